using Cyrotor.Unity.Event;

/// <summary>
/// The empire discovered an academy.
/// </summary>
public class EventAcademyDiscovered : EmpireEvent
{
	public EventAcademyDiscovered(Empire empire) : base(empire)
	{
	}
}
