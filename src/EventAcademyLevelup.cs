using Cyrotor.Unity.Event;

/// <summary>
/// The empire's academy went up a level.
/// </summary>
public class EventAcademyLevelup : EmpireEvent
{
	public EventAcademyLevelup(Empire empire) : base(empire)
	{
	}
}
