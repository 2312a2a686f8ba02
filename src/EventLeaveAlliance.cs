using Cyrotor.Unity.Event;

/// <summary>
/// The instigator empire left an alliance.
/// </summary>
public class EventLeaveAlliance : EmpireEvent
{
	public EventLeaveAlliance(Empire empire, Alliance alliance, Empire instigator) : base(empire, instigator, null)
	{
		this.Alliance = alliance;
	}

	public Alliance Alliance { get; private set; }
}
