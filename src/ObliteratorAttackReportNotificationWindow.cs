/*
 * Extends the damage report window with obliterator attack details: it shows the shield or super
 * shield label that matches the report's defense and fills four localized count labels from the
 * report.
 */
#region

using Cyrotor.Unity.Gui;

#endregion

public class ObliteratorAttackReportNotificationWindow : DamageReportNotificationWindow
{
    public AgeTransform DefenseLabel;

    public AgeTransform SuperDefenseLabel;

    public AgePrimitiveLabel DestroyedCommandPointsLabel;

    public AgePrimitiveLabel DamagedCommandPointsLabel;

    public AgePrimitiveLabel DestroyedImprovementsLabel;

    public AgePrimitiveLabel KilledPopulationsLabel;

    public ObliteratorAttackReportNotificationWindow() {}

    protected override void Refresh()
	{
		base.Refresh();

        // The cast yields null for any other report type, which AssertNotNull reports.
        var report = Report as ObliteratorAttackReport;
        Gui.AssertNotNull(report);

        // Each label is visible only for its own defense value, so any other value hides both.
        DefenseLabel.Visible = (report.Defense == ObliterationDefense.Shield);
        SuperDefenseLabel.Visible = (report.Defense == ObliterationDefense.SuperShield);

        DestroyedCommandPointsLabel.Text = Gui.Localize("%NotificationObliteratorAttackReportDestroyedCommandPointsDescription", report.DestroyedCommandPoints);
        DamagedCommandPointsLabel.Text = Gui.Localize("%NotificationObliteratorAttackReportDamagedCommandPointsDescription", report.DamagedCommandPoints);
        DestroyedImprovementsLabel.Text = Gui.Localize("%NotificationObliteratorAttackReportDestroyedImprovementsDescription", report.DestroyedImprovements);
        KilledPopulationsLabel.Text = Gui.Localize("%NotificationObliteratorAttackReportKilledPopulationsDescription", report.KilledPopulations);
	}
}
