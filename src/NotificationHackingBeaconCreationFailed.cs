/*
 * An information notification for a failed hacking beacon creation. It accepts only events of that
 * type and adds nothing beyond what the base node notification binds.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationHackingBeaconCreationFailed : NotificationOnGameNode
{
	public NotificationHackingBeaconCreationFailed()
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


		EventHackingBeaconCreationFailed evt = gameEvent as EventHackingBeaconCreationFailed;
		if (evt == null)
		{
			// Any other event type is logged, and Bind returns false.
			Game.LogError("The event must be an 'EventHackingBeaconCreationFailed' event.");
			return false;
		}

		return true;
	}
}
