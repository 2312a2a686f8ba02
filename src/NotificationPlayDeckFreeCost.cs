/*
 * Turns an EventPlayDeckFreeCost into a notification in its own window; it binds no data of its
 * own.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that playing a card from the deck costs nothing.
/// </summary>
public class NotificationPlayDeckFreeCost : GuiNotification
{
	public NotificationPlayDeckFreeCost()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PlayDeckFreeCostNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// Runs only after the base binding succeeds; other event types are logged and refused.
		if (!(gameEvent is EventPlayDeckFreeCost))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
