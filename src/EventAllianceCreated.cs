using Cyrotor.Unity.Event;

/// <summary>
/// An alliance was created; raised for each of its empires.
/// </summary>
public class EventAllianceCreated : EmpireEvent
{
	public EventAllianceCreated(Empire empire, Alliance alliance) : base(empire)
	{
		this.Alliance = alliance;
	}

	public Alliance Alliance { get; private set; }
}
