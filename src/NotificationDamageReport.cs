using Cyrotor.Unity.Event;

/// <summary>
/// Base for the notifications of a damage report; the report itself is kept in memory only.
/// </summary>
public abstract class NotificationDamageReport : NotificationOnGameNode
{
	protected NotificationDamageReport()
	{
	}

	public DamageReport Report { get; private set; }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventDamageReport eventDamageReport = gameEvent as EventDamageReport;
		if (eventDamageReport == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		this.Report = eventDamageReport.DamageReport;
		return true;
	}
}
