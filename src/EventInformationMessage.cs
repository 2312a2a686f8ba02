/*
 * Empire event carrying a message reference and a 64-bit quest instance ID, both stored as given.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using System;

public class EventInformationMessage : EmpireEvent
{
	public StaticString MessageReference { get; private set; }
	public UInt64 QuestInstanceID { get; private set; }

	public EventInformationMessage(Cyrotor.Unity.Game.Empire empire, StaticString messageReference, UInt64 questInstanceID)
		: base(empire)
	{
		this.MessageReference = messageReference;
		this.QuestInstanceID = questInstanceID;
	}
}
