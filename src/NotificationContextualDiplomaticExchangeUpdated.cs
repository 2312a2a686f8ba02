using Cyrotor.Unity.Event;

/// <summary>
/// Tells that a contextual diplomatic exchange of the empire was updated.
/// </summary>
public class NotificationContextualDiplomaticExchangeUpdated : NotificationOnContextualDiplomaticExchange
{
	public NotificationContextualDiplomaticExchangeUpdated()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<ContextualDiplomaticExchangeUpdateNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}
}
