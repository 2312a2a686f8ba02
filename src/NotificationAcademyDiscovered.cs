/*
 * Uses the academy-discovered window and accepts only an EventAcademyDiscovered. Any other event,
 * once the base binding succeeds, is logged as an error and refused.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that the empire discovered an academy.
/// </summary>
public class NotificationAcademyDiscovered : GuiNotification
{
	public NotificationAcademyDiscovered()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<AcademyDiscoveredNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		if (!(gameEvent is EventAcademyDiscovered))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
