using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The player selected fleets (for the tutorial).
/// </summary>
public class EventTutorial_FleetsSelected : EmpireEvent
{
	public EventTutorial_FleetsSelected(Empire empire) : base(empire)
	{
	}
}
