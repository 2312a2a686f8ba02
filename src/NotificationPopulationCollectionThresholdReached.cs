/*
 * Turns an EventPopulationCollectionThresholdReached into a notification in its own window; it
 * binds no data of its own.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that the empire's population collection reached a threshold.
/// </summary>
public class NotificationPopulationCollectionThresholdReached : GuiNotification
{
	public NotificationPopulationCollectionThresholdReached()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PopulationCollectionThresholdReachedNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// After a successful base binding, any other event type is logged and refused.
		if (!(gameEvent is EventPopulationCollectionThresholdReached))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
