using Cyrotor.Unity.Event;

/// <summary>
/// Warns that the bailiff will soon sell assets to cover the empire's debt.
/// </summary>
public class NotificationBailiffImminent : GuiNotification
{
	public NotificationBailiffImminent()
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
		if (!(gameEvent is EventBailiffImminent))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
