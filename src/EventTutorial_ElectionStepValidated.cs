using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The player validated an election step (for the tutorial).
/// </summary>
public class EventTutorial_ElectionStepValidated : EmpireEvent
{
	public EventTutorial_ElectionStepValidated(Empire empire) : base(empire)
	{
	}
}
