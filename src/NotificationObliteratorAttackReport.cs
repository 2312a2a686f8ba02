/*
 * Obliterator report for the attacking side; it selects the attack-report window and keeps the
 * text logic of NotificationObliteratorReport.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationObliteratorAttackReport : NotificationObliteratorReport
{
    public NotificationObliteratorAttackReport()
    {
        NotificationWindow = Gui.GuiService.GetWindow<ObliteratorAttackReportNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }
}
