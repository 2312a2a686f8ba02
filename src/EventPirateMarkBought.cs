/*
 * Empire event carrying only the empire, with an empty argument array.
 */
using Cyrotor.Unity.Event;

public class EventPirateMarkBought : EmpireEvent
{
	public EventPirateMarkBought(Empire empire) : base(empire, new object[0])
	{
	}
}
