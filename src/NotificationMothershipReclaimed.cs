/*
 * Mothership-reclaimed notification; it reuses the mothership-event binding and text and only
 * picks the generic information window.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationMothershipReclaimed : NotificationMothershipEvent
{
    public NotificationMothershipReclaimed()
    {
        NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }
}
