/*
 * A plain notification whose only setup is choosing the scan-view information window.
 */
using Cyrotor.Unity.Gui;

public class NotificationHackingOperationLeftUnassigned : GuiNotification
{
	public NotificationHackingOperationLeftUnassigned()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<ScanViewInformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}
}
