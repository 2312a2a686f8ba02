/*
 * Pirate mission report window: on show it casts the notification, fills the cause and ship and
 * blockade labels, and builds two resource tables. It also gives the mission report toggle the
 * same first-show reveal as the base class. A toggle plays the details panel's modifiers forward
 * or backward.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class PirateMissionReportNotificationWindow : NotificationWindow
{
    [Header("Cause")]
    public AgePrimitiveLabel CauseLabel;

    [Header("Mission Report Details")]
    public AgeTransform MissionReportPanel;
    public AgeControlToggle MissionReportToggle;
    public AgePrimitiveLabel DestroyedShipsCountLabel;
    public AgePrimitiveLabel DamagedShipsCountLabel;
    public AgePrimitiveLabel TurnsSpentBlockadingLabel;
    public AgeTransform RawLeechedResourcesLine;
    public Transform ResourceItemPrefab;
    public AgeTransform RawLeechedResourcesTable;
    public AgeTransform RawLeechedResourcesNoneLabel;

    [Header("Resources Gained")]
    public AgeTransform PlayerLeechedResourcesTable;
    public AgeTransform PlayerLeechedResourcesNoneLabel;
    /// <summary>
    /// Unscaled minimum; RealMinMissionReportLineHeight multiplies it by the upscale factor, so 32
    /// at a factor of 1.5 gives 48.
    /// </summary>
    public float MinMissionReportLineHeight = 32;

    public PirateMissionReportNotificationWindow() {}

    private NotificationPirateMissionReport NotificationPirateMissionReport { get; set; }
    private float RealMinMissionReportLineHeight
    {
        get
        {
            return (MinMissionReportLineHeight * AgeUtils.CurrentUpscaleFactor());
        }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        // The panel starts with the toggle off and its modifiers reset, so the details begin from
        // a known state.
        MissionReportToggle.State = false;
        MissionReportPanel.ResetAllModifiers(forceVisible: true);
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Same scheme as the base class: the toggle is hidden on a first show and revealed in
        // OnEndShow; otherwise it is shown and reset at once.
        if (FirstShow)
        {
            this.MissionReportToggle.Visible = false;
        }
        else
        {
            this.MissionReportToggle.Visible = true;
            this.MissionReportToggle.AgeTransform.ResetAllModifiers();
        }

        this.NotificationPirateMissionReport = this.GuiNotification as NotificationPirateMissionReport;
        Gui.AssertNotNull(this.NotificationPirateMissionReport);

        // The cause text key is built by inserting InterruptionCause between a fixed prefix and
        // suffix.
        CauseLabel.Text = Gui.Localize("%NotificationPirateMissionReportCause" + NotificationPirateMissionReport.InterruptionCause + "Title");
        DestroyedShipsCountLabel.Text = Gui.Localize("%NotificationPirateMissionReportDestroyedShipsTitle", Gui.HighlightText(NotificationPirateMissionReport.DestroyedShipsCount.ToString()));
        DamagedShipsCountLabel.Text = Gui.Localize("%NotificationPirateMissionReportDamagedShipsTitle", Gui.HighlightText(NotificationPirateMissionReport.DamagedShipsCount.ToString()));
        TurnsSpentBlockadingLabel.Text = Gui.Localize("%NotificationPirateMissionReportTurnsSpentBlockadingTitle", Gui.HighlightText(NotificationPirateMissionReport.TurnsSpentBlockading.ToString()));

        RefreshLeechedResourcesTable(RawLeechedResourcesTable, RawLeechedResourcesNoneLabel, NotificationPirateMissionReport.RawLeechedResources);
        // The line takes the larger of the table height and the scaled minimum: a 20 tall table
        // with a 48 minimum gives 48.
        RawLeechedResourcesLine.Height = (RawLeechedResourcesTable.Height > RealMinMissionReportLineHeight) ? RawLeechedResourcesTable.Height : RealMinMissionReportLineHeight;

        RefreshLeechedResourcesTable(PlayerLeechedResourcesTable, PlayerLeechedResourcesNoneLabel, NotificationPirateMissionReport.PlayerLeechedResources);
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();
        if (FirstShow)
        {
            this.MissionReportToggle.Visible = true;
            this.MissionReportToggle.AgeTransform.StartAllModifiers();
        }
    }

    /// <summary>
    /// An empty dictionary hides the table and shows the none label; otherwise items are bound,
    /// arranged and centered vertically.
    /// </summary>
    private void RefreshLeechedResourcesTable(AgeTransform table, AgeTransform noneLabel, Dictionary<StaticString, float> leechedResources)
    {
        if (leechedResources.Count > 0)
        {
            noneLabel.Visible = false;
            table.Visible = true;

            table.ReserveChildren(leechedResources.Count, ResourceItemPrefab, "LeechedResourceItem");
            table.RefreshChildrenIDictionary(leechedResources, this.RefreshLeechedResourceItem);

            table.ArrangeChildren();
            table.CenterOnParentVertically();
        }
        else
        {
            noneLabel.Visible = true;
            table.Visible = false;
        }
    }

    private void RefreshLeechedResourceItem(AgeTransform tableItem, KeyValuePair<StaticString, float> kvp, int index)
    {
        var resourceItem = tableItem.GetComponent<ResourceItem>();
        if (resourceItem != null)
        {
            // Each resource is located on the player empire with its treasury department, whatever
            // empire the report came from.
            var glr = new GuiLocatedResource(kvp.Key, Gui.PlayerEmpire.SimulationObject, Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>());
            resourceItem.Bind(glr, kvp.Value);
        }
    }

    /// <summary>
    /// Plays the panel forward when the toggle is on and backward when it is off.
    /// </summary>
    private void OnMissionReportCb(GameObject obj = null)
    {
        if (this.MissionReportToggle.State)
        {
            this.MissionReportPanel.StartAllModifiers();
        }
        else
        {
            this.MissionReportPanel.StartAllModifiers(forward: false);
        }
    }
}
