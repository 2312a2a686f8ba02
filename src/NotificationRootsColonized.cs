/*
 * Notification on a game node shown in the information window, adding nothing to the base binding,
 * text or serialization.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationRootsColonized : NotificationOnGameNode
{
	public NotificationRootsColonized()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}
}
