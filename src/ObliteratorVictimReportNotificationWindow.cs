/*
 * Extends the damage report window for the victim side: Refresh shows the defense label that
 * matches the report, fills three tables (damaged ships, destroyed improvements, killed
 * populations) from prefab items, and sets localized totals. OnEndHide releases tooltip data held
 * by every item in the three tables.
 */
#region

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class ObliteratorVictimReportNotificationWindow : DamageReportNotificationWindow
{
    public AgeTransform DefenseLabel;

    public AgeTransform SuperDefenseLabel;

    public AgePrimitiveLabel ShipsLabel;

    public AgePrimitiveLabel ImprovementsLabel;

    public AgePrimitiveLabel PopulationsLabel;

    public Transform ShipItemPrefab;

    public AgeTransform ShipsTable;

    public Transform ImprovementItemPrefab;

    public AgeTransform ImprovementsTable;

    public Transform PopulationItemPrefab;

    public AgeTransform PopulationsTable;

    public ObliteratorVictimReportNotificationWindow() {}

    protected override void Refresh()
	{
		base.Refresh();

        var report = Report as ObliteratorVictimReport;
        Gui.AssertNotNull(report);

        this.DefenseLabel.Visible = (report.Defense == ObliterationDefense.Shield);
        this.SuperDefenseLabel.Visible = (report.Defense == ObliterationDefense.SuperShield);

        // Each table first reserves one child per entry from its prefab, then binds the entries to
        // those children in order.
        this.ShipsTable.ReserveChildren(report.DamagedShips.Count, this.ShipItemPrefab, "Item");
        this.ShipsTable.RefreshChildrenIList(report.DamagedShips, RefreshShipItem);

        this.ImprovementsTable.ReserveChildren(report.DestroyedImprovements.Count, this.ImprovementItemPrefab, "Item");
        this.ImprovementsTable.RefreshChildrenIList(report.DestroyedImprovements, RefreshImprovementItem);

        this.PopulationsTable.ReserveChildren(report.KilledPopulations.Count, this.PopulationItemPrefab, "Item");
        // Populations come from a dictionary, so each row receives a key and count pair.
        this.PopulationsTable.RefreshChildrenIDictionary(report.KilledPopulations, RefreshPopulationItem);
        this.ShipsLabel.Text = Gui.Localize("%NotificationObliteratorVictimReportShipsDescription", report.DamagedShips.Count);
        this.ImprovementsLabel.Text = Gui.Localize("%NotificationObliteratorVictimReportImprovementsDescription", report.DestroyedImprovements.Count);

        // The populations label shows the sum of the counts, not the number of rows: {A: 3, B: 2}
        // gives 5 while the table shows two rows.
        int killedPopulations = 0;

        foreach (var kvp in report.KilledPopulations)
        {
            killedPopulations += kvp.Value;
        }

        this.PopulationsLabel.Text = Gui.Localize("%NotificationObliteratorVictimReportPopulationsDescription", killedPopulations);
	}

    /// <summary>
    /// Walks each table's items and releases their tooltip data after the base hide work.
    /// </summary>
    protected override void OnEndHide()
    {
        base.OnEndHide();

        {
            var components = this.ShipsTable.GetComponentsInChildren<DestroyedShipInfoItem>();
            for (int i = 0; i < components.Length; i++)
            {
                components[i].AgeTransform.AgeTooltip.ReleaseData();
            }
        }

        {
            var components = this.ImprovementsTable.GetComponentsInChildren<ObliteratorImprovementItem>();
            for (int i = 0; i < components.Length; i++)
            {
                components[i].AgeTransform.AgeTooltip.ReleaseData();
            }
        }

        {
            var components = this.PopulationsTable.GetComponentsInChildren<ObliteratorPopulationItem>();
            for (int i = 0; i < components.Length; i++)
            {
                components[i].AgeTransform.AgeTooltip.ReleaseData();
            }
        }
    }

    /// <summary>
    /// Rows without the matching item component are left unbound; the same holds for the two
    /// methods below.
    /// </summary>
    private void RefreshShipItem(AgeTransform tableItem, DestroyedShipInfo shipInfo, int index)
	{
        var item = tableItem.GetComponent<DestroyedShipInfoItem>();
        if (item != null)
        {
            item.Refresh(shipInfo);
        }
	}

	private void RefreshImprovementItem(AgeTransform tableItem, StarSystemImprovementDefinition improvementDefinition, int index)
	{
        var item = tableItem.GetComponent<ObliteratorImprovementItem>();
        if (item != null)
        {
            item.Refresh(improvementDefinition);
        }
	}

	private void RefreshPopulationItem(AgeTransform tableItem, KeyValuePair<StaticString, int> kvp, int index)
	{
        var item = tableItem.GetComponent<ObliteratorPopulationItem>();
        if (item != null)
        {
            item.Refresh(kvp.Key, kvp.Value);
        }
	}
}
