using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The player did a simple action the tutorial waits for.
/// </summary>
public class EventTutorial_SimpleActionExecuted : EmpireEvent
{
	public EventTutorial_SimpleActionExecuted(Empire empire) : base(empire)
	{
	}
}
