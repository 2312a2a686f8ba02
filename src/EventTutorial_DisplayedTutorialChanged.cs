using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The tutorial shown to the player changed.
/// </summary>
public class EventTutorial_DisplayedTutorialChanged : EmpireEvent
{
	public EventTutorial_DisplayedTutorialChanged(Empire empire) : base(empire)
	{
	}
}
