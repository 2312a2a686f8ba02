/*
 * Notification on a game node for an imminent rebellion, shown in the information window; Bind
 * only adds a check that the event is an EventRebellionImminent.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class NotificationRebellionImminent : NotificationOnGameNode
{
	public NotificationRebellionImminent()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		return gameEvent is EventRebellionImminent;
	}
}
