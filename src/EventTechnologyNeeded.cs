using Cyrotor.Unity.Event;

/// <summary>
/// The empire needs a technology for what it tried to do.
/// </summary>
public class EventTechnologyNeeded : EmpireEvent
{
	public EventTechnologyNeeded(Empire empire) : base(empire)
	{
	}
}
