/*
 * Empire event with an empty argument list and no fields of its own.
 */
using Cyrotor.Unity.Event;

public class EventPlayDeckFreeCost : EmpireEvent
{
	public EventPlayDeckFreeCost(Empire empire) : base(empire, new object[0])
	{
	}
}
