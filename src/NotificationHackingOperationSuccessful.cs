/*
 * When activated, this looks for the local player's outcome-selection notification on the same
 * game node. It leaves scan view if needed and toggles that notification through the service
 * instead. The default activation runs only when no such notification exists.
 */
using Cyrotor.Unity.Gui;

public class NotificationHackingOperationSuccessful: NotificationHackingStatusChanged
{
	public NotificationHackingOperationSuccessful()
	{
	}

	public override void OnActivate()
	{
		foreach (GuiNotification guiNotification in Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications())
		{
			NotificationHackingOperationOutcomeSelection hackingSelectionNotification = guiNotification as NotificationHackingOperationOutcomeSelection;
			// Notifications are matched by game node GUID, and the first match found ends the
			// search.
			if (hackingSelectionNotification != null && hackingSelectionNotification.GameNode.GUID == this.GameNode.GUID)
			{
				// Toggle the scan view and refresh, so that actions are available right away
				if (Gui.GuiGameWindowService.IsInScanView)
				{
					Gui.GuiGameWindowService.ToggleScanView();
					Gui.GuiGameWindowService.ManualRefresh();
				}

				Gui.GuiNotificationService.ToggleGuiNotification(hackingSelectionNotification, false);
				return;
			}
		}
		
		base.OnActivate();
	}
}
