using Cyrotor.Unity.Event;

/// <summary>
/// The empire fell into anarchy.
/// </summary>
public class EventAnarchyStarted : EmpireEvent
{
	public EventAnarchyStarted(Empire empire) : base(empire)
	{
	}
}
