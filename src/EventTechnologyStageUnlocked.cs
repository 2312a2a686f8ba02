using Cyrotor.Unity.Event;

/// <summary>
/// The empire unlocked a new technology stage.
/// </summary>
public class EventTechnologyStageUnlocked : EmpireEvent
{
	public EventTechnologyStageUnlocked(Empire empire) : base(empire)
	{
	}
}
