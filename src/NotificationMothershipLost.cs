/*
 * Mothership-lost notification; it keeps all of NotificationMothershipEvent's binding and text and
 * only picks the generic information window.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationMothershipLost : NotificationMothershipEvent
{
    public NotificationMothershipLost()
    {
        NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }
}
