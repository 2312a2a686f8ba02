/*
 * Notification window whose manage callback minimizes the notification and then requests the
 * management view for the star system node named in the notification.
 */
#region

using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class OutpostToColonyNotificationWindow : NotificationWindow
{
    public OutpostToColonyNotificationWindow() {}

    public NotificationOutpostToColony OutpostToColonyNotification { get { return this.GuiNotification as NotificationOutpostToColony; } }

    private void OnManageCb(GameObject obj = null)
    {
        this.OnMinimizeCb(obj);
        Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(OutpostToColonyNotification.GameNode.GUID);
    }
}
