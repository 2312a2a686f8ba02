/*
 * Empire event with no payload, built with an empty argument array.
 */
using Cyrotor.Unity.Event;

public class EventPopulationTransferredToSpaceport : EmpireEvent
{
	public EventPopulationTransferredToSpaceport(Empire empire) : base(empire, new object[0])
	{
	}
}
