/*
 * Obliterator report for the side that was hit; it selects the victim-report window and keeps the
 * text logic of NotificationObliteratorReport.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class NotificationObliteratorVictimReport : NotificationObliteratorReport
{
    public NotificationObliteratorVictimReport()
    {
        NotificationWindow = Gui.GuiService.GetWindow<ObliteratorVictimReportNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }
}
