/*
 * Turns an EventPlayDeckNewSlot into a notification in its own window, with no data beyond the
 * base binding.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that the deck has a new slot.
/// </summary>
public class NotificationPlayDeckNewSlot : GuiNotification
{
	public NotificationPlayDeckNewSlot()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PlayDeckNewSlotNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// A wrong event type is logged and refused after the base binding has run.
		if (!(gameEvent is EventPlayDeckNewSlot))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
