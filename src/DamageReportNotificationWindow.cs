/*
 * Abstract base for damage report notifications: the description comes from the notification, and
 * a toggle drives the modifiers of a report panel. Load puts the toggle off and resets the panel,
 * the first completed show animates the toggle in, and each show marks the window dirty.
 */
using System.Collections;
using Cyrotor.Unity.Gui;
using UnityEngine;

public abstract class DamageReportNotificationWindow: NotificationWindow
{
    public AgeTransform ReportPanel;
    public AgeControlToggle ReportToggle;

    /// <summary>
    /// Null when the notification is of another type; Report dereferences it, so it requires a
    /// damage report notification.
    /// </summary>
    public NotificationDamageReport NotificationDamageReport
    {
        get
        {
            return this.GuiNotification as NotificationDamageReport;
        }
    }

    public DamageReport Report
    {
        get
        {
            return this.NotificationDamageReport.Report;
        }
    }
    protected override IEnumerator Load()
    {
        yield return base.Load();
        this.ReportToggle.State = false;
        this.ReportPanel.ResetAllModifiers(true, false, true);
    }
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Marked dirty on every show so the description is refreshed.
        this.Dirty = true;
    }
    protected override void OnEndShow()
    {
        base.OnEndShow();
        if (this.FirstShow)
        {
            this.ReportToggle.Visible = true;
            this.ReportToggle.AgeTransform.StartAllModifiers(true, false);
        }
    }
    protected override void Refresh()
    {
        base.Refresh();
        this.NotificationDescription.Text = this.GuiNotification.GetDescription();
    }
    private void OnReportCb(GameObject obj = null)
    {
        // The toggle state picks the first argument passed when starting the panel's modifiers.
        if (this.ReportToggle.State)
        {
            this.ReportPanel.StartAllModifiers(true, false);
        }
        else
        {
            this.ReportPanel.StartAllModifiers(false, false);
        }
    }

}
