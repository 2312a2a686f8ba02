/*
 * Turns an EventTradingHeadquarterLost into a notification in the shared information window, with
 * no data beyond the base binding.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that the empire lost its trading headquarter.
/// </summary>
public class NotificationTradingHeadquarterLost : GuiNotification
{
	public NotificationTradingHeadquarterLost()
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
		// Any other event type is logged and refused.
		if (!(gameEvent is EventTradingHeadquarterLost))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
