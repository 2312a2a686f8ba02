using Cyrotor.Unity.Event;

/// <summary>
/// An alliance was destroyed because of the instigator empire.
/// </summary>
public class EventAllianceDestroyed : EmpireEvent
{
	public EventAllianceDestroyed(Empire empire, Alliance alliance, Empire instigator) : base(empire, instigator, null)
	{
		this.Alliance = alliance;
	}

	public Alliance Alliance { get; private set; }
}
