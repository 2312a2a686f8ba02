/*
 * Icon button for one notification. Bind shows the notification's icon and title tooltip, clears
 * the toggle, and draws read notifications at half alpha.
 */
using UnityEngine;

public class NotificationItem : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveImage IconImage;

	public AgeTooltip Tootlip;

	public GuiNotification GuiNotification { get; private set; }

	public void Bind(GuiNotification guiNotification)
	{
		GuiNotification = guiNotification;
		IconImage.Image = GuiNotification.GetIcon(GuiNotification.NotificationItemIconSize);
		Tootlip.Content = GuiNotification.GetTitle();
		Toggle.State = false;
		IconImage.AgeTransform.Alpha = ((!GuiNotification.AlreadyRead) ? 1f : 0.5f);
	}

	private void OnToggleCb(GameObject obj = null)
	{
		if (!AgeManager.AutoInit)
		{
			// While the notification window is showing or hiding, the click does not toggle the
			// notification and only inverts the toggle state.
			if (!GuiNotification.NotificationWindow.Showing && !GuiNotification.NotificationWindow.Hiding)
			{
				Gui.GuiNotificationService.ToggleGuiNotification(GuiNotification);
			}
			else
			{
				Toggle.State = !Toggle.State;
			}
			// Alpha is recomputed after the click so that the read state is reflected as it stands
			// now.
			IconImage.AgeTransform.Alpha = ((!GuiNotification.AlreadyRead) ? 1f : 0.5f);
		}
	}
}
