/*
 * Information-window notification with no data of its own; its texts and images come from the
 * base.
 */
using Cyrotor.Unity.Gui;

public class NotificationLowEmpireManpower : GuiNotification
{
	public NotificationLowEmpireManpower()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
	}
}
