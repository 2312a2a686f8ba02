/*
 * Turns an EventTimeBubbleExpired into a notification in the shared information window, keeping no
 * data of its own.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that a time bubble expired.
/// </summary>
public class NotificationTimeBubbleExpired : GuiNotification
{
	public NotificationTimeBubbleExpired()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// A wrong event type is logged and the bind fails.
		if (!(gameEvent is EventTimeBubbleExpired))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
