using Cyrotor.Unity.Event;

/// <summary>
/// The empire lost an automated fleet.
/// </summary>
public class EventAutomatedFleetLost : EmpireEvent
{
	public EventAutomatedFleetLost(Empire empire) : base(empire)
	{
	}
}
