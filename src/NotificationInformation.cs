/*
 * Generic notification that accepts any event the base binds. The title is the event's type name
 * and the description its ToString text. Both are captured at Bind and saved as elements, so they
 * show unchanged after a load.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationInformation : GuiNotification
{
	private string title;

	private string description;

	public NotificationInformation()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// Captured as text at bind time, so later changes to the event do not show in the
		// notification.
		title = gameEvent.GetType().ToString();
		description = gameEvent.ToString();
		return true;
	}

	public override string GetTitle()
	{
		return title;
	}

	public override string GetDescription()
	{
		return description;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		title = serializer.SerializeElement("Title", title);
		description = serializer.SerializeElement("Description", description);
	}
}
