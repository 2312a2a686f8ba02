using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The player opened a tutorial page.
/// </summary>
public class EventTutorialPageOpened : EmpireEvent
{
	public EventTutorialPageOpened(Empire empire) : base(empire)
	{
	}
}
