/*
 * Announces a discovered luxury resource. Bind copies the event's resource name, which is saved as
 * an element. The description fills the base template with the luxury's localized title and its
 * symbol string.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationLuxuryDiscovered : GuiNotification
{
	public StaticString LuxuryName
	{
		get;
		private set;
	}

	public NotificationLuxuryDiscovered()
	{
		NotificationWindow = Gui.GuiService.GetWindow<LuxuryDiscoveredNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventLuxuryDiscovered eventLuxuryDiscovered = gameEvent as EventLuxuryDiscovered;
		if (eventLuxuryDiscovered == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		LuxuryName = eventLuxuryDiscovered.ResourceName;
		return true;
	}

	public override string GetDescription()
	{
		// The arguments fill the template in this order: the luxury's localized title, then its
		// symbol string.
		string a = Gui.Localize(base.GetDescription(), Gui.GetLocalizedTitle(LuxuryName), Gui.GetSymbolString(LuxuryName, true));
        return a;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		LuxuryName = serializer.SerializeElement("LuxuryName", LuxuryName);
	}
}
