using Cyrotor.Unity.Event;

/// <summary>
/// The empire colonized a system that holds an academy.
/// </summary>
public class EventAcademyColonized : EmpireEvent
{
	public EventAcademyColonized(Empire empire) : base(empire)
	{
	}
}
