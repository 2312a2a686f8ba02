/*
 * Empire event holding just the empire and an empty argument array.
 */
using Cyrotor.Unity.Event;

public class EventPlayDeckNewSlot : EmpireEvent
{
	public EventPlayDeckNewSlot(Empire empire) : base(empire, new object[0])
	{
	}
}
