/*
 * Empire event that holds nothing beyond the empire it is raised for.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventHackingOperationLeftUnassigned : EmpireEvent
{
	public EventHackingOperationLeftUnassigned(Cyrotor.Unity.Game.Empire empire) : base(empire) { }
}
