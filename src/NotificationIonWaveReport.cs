/*
 * Damage report for an ion wave, shown in its own window. Bind records the indices of the
 * instigating empire and of the notified empire, and both are saved as attributes.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationIonWaveReport : NotificationDamageReport
{
	public int InstigatorEmpireIndex
	{
		get;
		private set;
	}

	public int MyEmpireIndex
	{
		get;
		private set;
	}

	public NotificationIonWaveReport()
	{
		NotificationWindow = Gui.GuiService.GetWindow<IonWaveReportNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventIonWaveReport eventIonWaveReport = gameEvent as EventIonWaveReport;
		if (eventIonWaveReport == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// Both empires must be set on the event, since their Index values are read directly.
		InstigatorEmpireIndex = eventIonWaveReport.Instigator.Index;
		MyEmpireIndex = eventIonWaveReport.Empire.Index;
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The instigator's index is stored under the key "InstigatorIndex".
		InstigatorEmpireIndex = serializer.SerializeAttribute("InstigatorIndex", InstigatorEmpireIndex);
		MyEmpireIndex = serializer.SerializeAttribute("MyEmpireIndex", MyEmpireIndex);
	}
}
