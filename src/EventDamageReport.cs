using Cyrotor.Unity.Game;

/// <summary>
/// A strike's damage report, raised for one empire at the report's node.
/// </summary>
public abstract class EventDamageReport : EventOnGameNode
{
	protected EventDamageReport(Empire empire, Empire instigator, DamageReport damageReport) : base(empire, instigator, damageReport.GameNode)
	{
		this.DamageReport = damageReport;
	}

	public DamageReport DamageReport { get; private set; }
}
