using Cyrotor.Unity.Event;

/// <summary>
/// The empire failed to explore a curiosity.
/// </summary>
public class EventCuriosityFailed : EmpireEvent
{
	public EventCuriosityFailed(Empire empire) : base(empire)
	{
	}
}
