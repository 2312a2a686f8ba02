using Cyrotor.Unity.Event;

/// <summary>
/// Tells that the empire fell into anarchy.
/// </summary>
public class NotificationAnarchyStarted : GuiNotification
{
	public NotificationAnarchyStarted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
		// A change's anarchy starts as its turn ends: the notification lives on through the next turn.
		this.AddLifeIfTurnIsPending();
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		if (!(gameEvent is EventAnarchyStarted))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
