/*
 * Shows a star system cell with one circle per planet and a blackout icon whose tooltip gives the
 * remaining turns. Bind takes the row data as a GuiColonizedStarSystem, and its setter moves the
 * colonization-changed and refreshed subscriptions from the old node to the new one, so node
 * events rerun Refresh. BindPlanetCircleItem fills planetCircleItems while the planet table is
 * refreshed, and Refresh and Unbind walk that list. Unbind releases the items and sets the system
 * to null, which drops the node subscriptions.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class GuiTableCellSystemStatus : GuiTableCellText
{
    #region Fields

    public AgeTransform PlanetCirclesTable;
    public Transform PlanetCircleItemPrefab;
    public AgeControlButton SelectionButton;
    public AgeTransform LabelGroup;
    public AgeTransform BlackoutIcon;

    private GuiColonizedStarSystem privateGuiColonizedStarSystem;
    private List<PlanetCircleItem> planetCircleItems = new List<PlanetCircleItem>();

    #endregion

    #region Properties

    public GuiColonizedStarSystem GuiColonizedStarSystem
    {
        get { return this.privateGuiColonizedStarSystem; }
        // Both guards check the whole chain down to Node, so a system without a node is stored
        // without subscribing to events.
        private set
        {
            if (this.privateGuiColonizedStarSystem != null && this.privateGuiColonizedStarSystem.ColonizedStarSystem != null && this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node != null)
            {
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node.OnColonizationChanged -= StarSystemNode_OnColonizationChanged;
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node.Refreshed -= StarSystemNode_Refreshed;
            }

            this.privateGuiColonizedStarSystem = value;
            if (this.privateGuiColonizedStarSystem != null && this.privateGuiColonizedStarSystem.ColonizedStarSystem != null && this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node != null)
            {
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node.OnColonizationChanged += StarSystemNode_OnColonizationChanged;
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Node.Refreshed += StarSystemNode_Refreshed;
            }
        }
    }
    #endregion

    #region IGuiPanelHelper implementation

    public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
    {
        // The base always gets false; the interactive argument only decides SelectionButton
        // visibility below.
        base.Bind(columnInfo, data, false);

        this.GuiColonizedStarSystem = this.data as GuiColonizedStarSystem;

        // Cleared before the table refresh because BindPlanetCircleItem appends one entry per
        // bound child.
        this.planetCircleItems.Clear();
        // Reserves one child per planet from the prefab, then binds each planet to its child in
        // list order.
        PlanetCirclesTable.ReserveChildren(this.GuiColonizedStarSystem.ColonizedStarSystem.Node.Planets.Count, this.PlanetCircleItemPrefab, "PlanetCirleItem");
        this.PlanetCirclesTable.RefreshChildrenIList<Planet>(this.GuiColonizedStarSystem.ColonizedStarSystem.Node.Planets, this.BindPlanetCircleItem);
        this.PlanetCirclesTable.ArrangeChildren(false);
        this.PlanetCirclesTable.StrictVisibility = true;
        this.PlanetCirclesTable.ArrangeChildren(false);
        this.PlanetCirclesTable.CenterOnParentHorizontally();

        this.SelectionButton.Visible = interactive;
    }

    public override void Unbind()
    {
        for (int index = 0; index < this.planetCircleItems.Count; index++)
        {
            this.planetCircleItems[index].Unbind();
        }
        this.planetCircleItems.Clear();

        this.GuiColonizedStarSystem = null;

        base.Unbind();
    }

    public override void Refresh()
    {
        base.Refresh();

        for (int index = 0; index < this.planetCircleItems.Count; index++)
        {
            // Every circle is refreshed in the Owned exploration state.
            this.planetCircleItems[index].Refresh(EntityExploration.State.Owned);
        }

        // The tooltip joins the localized blackout description with a new line holding the
        // highlighted count of remaining turns.
        if (GuiColonizedStarSystem.ColonizedStarSystem.IsBlackedOut)
        {
            BlackoutIcon.Visible = true;

            var StrBuilder = new System.Text.StringBuilder();
            StrBuilder.Append(Gui.Localize("%StarSystemLabelBlackoutDescription"));
            StrBuilder.Append(string.Format("\n{0} {1} [turn]", Gui.Localize("%PanelFeatureRemainingTurnsTitle"), Gui.HighlightText(GuiColonizedStarSystem.ColonizedStarSystem.GetBlackoutRemainingTurns().ToString())));
            BlackoutIcon.AgeTooltip.Content = StrBuilder.ToString();
        }
        else
        {
            BlackoutIcon.Visible = false;
        }

        // Arranged last because the icon visibility set above changes the content of the label
        // group.
        this.LabelGroup.ArrangeChildren(false);
    }

    protected override void Awake()
    {
        base.Awake();

        // Set at wake so the table already has strict visibility before the first Bind.
        this.PlanetCirclesTable.StrictVisibility = true;
    }

    #endregion

    #region

    private void BindPlanetCircleItem(AgeTransform tableItem, Planet planet, int index)
    {
        PlanetCircleItem planetCircleItem = tableItem.GetComponent<PlanetCircleItem>();
        // Children without a PlanetCircleItem component are skipped and not tracked.
        if (planetCircleItem != null)
        {
            planetCircleItem.Bind(planet.StarSystemNode, index);

            this.planetCircleItems.Add(planetCircleItem);
        }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Both node events trigger a full Refresh of the cell.
    /// </summary>
    private void StarSystemNode_OnColonizationChanged(object sender)
    {
        this.Refresh();
    }

    private void StarSystemNode_Refreshed(object sender)
    {
        this.Refresh();
    }

    #endregion
}
