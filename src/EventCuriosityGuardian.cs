using Cyrotor.Unity.Event;

/// <summary>
/// A guardian protects a curiosity the empire tried to explore.
/// </summary>
public class EventCuriosityGuardian : EmpireEvent
{
	public EventCuriosityGuardian(Empire empire) : base(empire)
	{
	}
}
