/*
 * Shows a modal list of a colonized star system's improvements, lets the player tick some of them
 * and, after a confirmation box, posts one order to scrap every ticked one. The caller must set
 * ColonizedStarSystem before showing: OnBeginShow builds filteredImprovements from it, empties the
 * selection and subscribes to the system's two improvement-collection events, which rebuild the
 * list and mark the window dirty. Refresh prunes the selection against the filtered list, then
 * binds one table row per filtered improvement and updates the upkeep label, hero panel and scrap
 * button. OnEndHide unbinds the rows, unsubscribes and clears ColonizedStarSystem, so it must be
 * set again before the next show.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

#endregion

using UnityEngine;

#pragma warning disable 0067

public class ImprovementsManagementModalWindow : GuiModalWindow
{
    #region Fields

    public AgePrimitiveLabel UpkeepLabel;

    public AgeTransform ImprovementsTable;

    public Transform StarSystemImprovementItemPrefab;

    public AgeTransform HeroGroup;
    public AgePrimitiveImage HeroPortrait;
    public AgePrimitiveLabel HeroName;
    public AgePrimitiveLabel HeroUpkeepLabel;
    public AgeTooltip HeroTooltip;

    public AgeControlButton ScrapButton;
    public AgePrimitiveLabel ScrapButtonLabel;

    /// <summary>
    /// Empire whose treasury prices the scrap total and whose index the scrap order carries;
    /// OnPlayerEmpireChanged replaces it.
    /// </summary>
    public Empire PlayerEmpire;

    #endregion

    #region Private Fields
    
    /// <summary>
    /// Rows the table shows: every improvement of the system except star-system improvements whose
    /// definition is a population transform. It is always rebuilt whole from the system, never
    /// edited row by row.
    /// </summary>
    private List<Improvement> filteredImprovements = new List<Improvement>();

    /// <summary>
    /// Improvements the player has ticked. Created in Load and nulled in Unload, so it exists only
    /// while the window is loaded; RefreshSelection keeps it a subset of filteredImprovements.
    /// </summary>
    private List<Improvement> selectedImprovements;

    #endregion

    #region Properties

    public ColonizedStarSystem ColonizedStarSystem { get; set; }

    #endregion

    #region Methods

    protected override IEnumerator Load()
    {
        yield return base.Load();

        this.selectedImprovements = new List<Improvement>();
    }

    protected override void Unload()
    {
        this.selectedImprovements = null;

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        Gui.AssertNotNull(this.ColonizedStarSystem);
        this.RebuildListOfFilteredImprovements();
        // Emptied after the rebuild so each show starts with nothing ticked; pruning alone would
        // keep entries still present in the system.
        this.selectedImprovements.Clear();

        this.ColonizedStarSystem.StarSystemImprovementCollectionChange += ColonizedStarSystem_StarSystemImprovementCollectionChange;
        this.ColonizedStarSystem.RecipeImprovementCollectionChange += ColonizedStarSystem_RecipeImprovementCollectionChange;
        // Refreshes at once instead of waiting for Dirty, so the first drawn frame already shows
        // this system.
        this.RefreshNow();
    }

    protected override void OnEndHide()
    {
        // Every row is unbound before the system reference is dropped below.
        foreach (ImprovementItem boundItem in this.ImprovementsTable.GetChildren<ImprovementItem>(true))
        {
            boundItem.Unbind();
        }

        this.filteredImprovements.Clear();

        this.ColonizedStarSystem.StarSystemImprovementCollectionChange -= ColonizedStarSystem_StarSystemImprovementCollectionChange;
        this.ColonizedStarSystem.RecipeImprovementCollectionChange -= ColonizedStarSystem_RecipeImprovementCollectionChange;
        // Cleared only after the unsubscriptions above, which still need the reference.
        this.ColonizedStarSystem = null;

        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Pruning runs first so the rows bound below and the total in RefreshButton never count an
        // improvement that has left the list.
        this.RefreshSelection();

        UpkeepLabel.Text = Gui.Localize("%ImprovementsManagementTotalUpkeepTitle", this.ColonizedStarSystem.LocalizedName, this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemMoneyUpkeep));

        // The table is sized to the filtered count from the prefab, then each row is bound to its
        // improvement through RefreshImprovementItem.
        ImprovementsTable.ReserveChildren(this.filteredImprovements.Count, StarSystemImprovementItemPrefab, "Improvement");
        ImprovementsTable.RefreshChildrenIList<Improvement>(this.filteredImprovements, this.RefreshImprovementItem);

        this.HeroGroup.Visible = this.ColonizedStarSystem.AssignedHero != null;
        if (this.HeroGroup.Visible)
        {
            GuiHero existingHero = new GuiHero(this.ColonizedStarSystem.AssignedHero);
            this.HeroPortrait.Image = existingHero.GetImage(Gui.ImageSize.Medium);
            this.HeroName.Text = existingHero.Title;
            float upkeep = existingHero.Upkeep;
            // Upkeep under 10 gets one decimal and larger values none, so 7.5 keeps its decimal
            // while 12.5 is shown without one.
            this.HeroUpkeepLabel.Text = (upkeep < 10f ? upkeep.ToString(1) : upkeep.ToString(0)) + "[upkeepColored]";
            this.HeroTooltip.Class = existingHero.TooltipClass;
            this.HeroTooltip.Content = existingHero.Name;
            this.HeroTooltip.Target = existingHero;
            this.HeroTooltip.Context = Gui.PlayerEmpire;
        }

        this.RefreshButton();
    }

    private void RefreshImprovementItem(AgeTransform tableItem, Improvement improvement, int index)
    {
        ImprovementItem improvementItem = tableItem.GetComponent<ImprovementItem>();
        improvementItem.Bind(improvement, this.ColonizedStarSystem, base.gameObject);
        // Rows are rebound on every refresh and may now hold a different improvement, so the
        // toggle is restored from selectedImprovements rather than kept from before.
        improvementItem.Toggle.State = this.selectedImprovements.Contains(improvement);
    }

    private void RefreshButton()
    {
        // With nothing ticked the button is disabled and shows the plain title instead of a total.
        if (this.selectedImprovements.Count == 0)
        {
            this.ScrapButton.Enable = false;
            this.ScrapButtonLabel.Text = "%ImprovementsManagementScrapButtonTitle";
        }
        else
        {
            this.ScrapButton.Enable = true;
            float totalIpCost = 0;
            for (int i = 0; i < this.selectedImprovements.Count; i++)
            {
                StarSystemImprovement improvement = this.selectedImprovements[i] as StarSystemImprovement;
                // Only destructible star-system improvements add to the total; other selected
                // improvements still go into the order but count zero here. Two destructible items
                // worth 40 and 25 plus one non-star-system item give 65.
                if (improvement != null && improvement.IsDestructible())
                {
                    totalIpCost += DepartmentOfTheTreasury.GetScrapValue(this.PlayerEmpire, improvement);
                }
            }
            this.ScrapButtonLabel.Text = Gui.Localize("%ImprovementsManagementScrapImprovementsButtonTitle", totalIpCost.ToString(0) + Gui.GetSymbolString(SimulationProperties.StarSystem.NetSystemMoney));
        }
    }

    private void RefreshSelection()
    {
        // Removals are gathered first and applied afterwards, since removing from
        // selectedImprovements while indexing through it would skip entries.
        List<Improvement> improvementsToRemove = new List<Improvement>();
        for (int i = 0; i < this.selectedImprovements.Count; i++)
        {
            if (!this.filteredImprovements.Contains(this.selectedImprovements[i]))
            {
                improvementsToRemove.Add(this.selectedImprovements[i]);
            }
        }

        for (int i = 0; i < improvementsToRemove.Count; i++)
        {
            this.selectedImprovements.Remove(improvementsToRemove[i]);
        }
    }

    private void RebuildListOfFilteredImprovements()
    {
        this.filteredImprovements.Clear();
        for (int i = 0; i < this.ColonizedStarSystem.AllImprovements.Count; i++)
        {
            // Population-transform star-system improvements are left out, so they can neither be
            // shown nor selected for scrapping.
            if (this.ColonizedStarSystem.AllImprovements[i] is StarSystemImprovement && ((StarSystemImprovement)this.ColonizedStarSystem.AllImprovements[i]).StarSystemImprovementDefinition is StarSystemPopulationTransformImprovementDefinition)
            {
                continue;
            }
            this.filteredImprovements.Add(this.ColonizedStarSystem.AllImprovements[i]);
        }
    }

    #endregion

    #region Callbacks

    private void OnToggleImprovementCb(GameObject obj)
    {
        ImprovementItem improvementItem = obj.GetComponent<ImprovementItem>();
        if (improvementItem != null)
        {
            // Both branches check Contains, so repeated toggle events never add an improvement
            // twice or remove a missing one.
            if (improvementItem.Toggle.State && !this.selectedImprovements.Contains(improvementItem.Improvement))
            {
                this.selectedImprovements.Add(improvementItem.Improvement);
            }
            else if (!improvementItem.Toggle.State && this.selectedImprovements.Contains(improvementItem.Improvement))
            {
                this.selectedImprovements.Remove(improvementItem.Improvement);
            }
        }

        // Only the button is refreshed, since a toggle changes the total but not the rows.
        this.RefreshButton();
    }

    private void OnScrapCb(GameObject obj = default(GameObject))
    {
        string description;

        description = Gui.Localize("%ImprovementsManagementConfirmScrapDescription");

        string title = "%MessageBoxConfirmationTitle";
        string ok = "%MessageBoxValidateTitle";
        string cancel = "%MessageBoxCancelTitle";

        // Nothing is scrapped here; the order is only built in OnScrapImprovementConfirmation when
        // the player accepts.
        Gui.GuiService.ShowMessage(description, MessageBoxType.IMPORTANT, OnScrapImprovementConfirmation, title, ok, cancel);
    }

    private void OnScrapImprovementConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            // All selected GUIDs go into a single order. The selection is not cleared here;
            // RefreshSelection drops entries once they leave the rebuilt list.
            GameEntityGUID[] improvementGuids = new GameEntityGUID[this.selectedImprovements.Count];
            for (int i = 0; i < this.selectedImprovements.Count; i++)
            {
                improvementGuids[i] = this.selectedImprovements[i].GUID;
            }
           
            Order order = new OrderScrapStarSystemImprovements(this.PlayerEmpire.Index, this.ColonizedStarSystem.GUID, improvementGuids, false);
            PlayerController controller = Gui.GetActivePlayerController();
            controller.PostOrder(order);
        }
    }

    private void OnPlayerEmpireChanged(Empire empire)
    {
        this.PlayerEmpire = empire;
        // The window closes instead of rebinding to the new empire.
        Gui.GuiService.HideWindow(this);
    }

    #endregion

    private void ColonizedStarSystem_StarSystemImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        // Both collection events are handled alike: the filtered list is rebuilt at once and the
        // rows are redrawn on the next refresh through Dirty.
        this.RebuildListOfFilteredImprovements();
        this.Dirty = true;
    }

    private void ColonizedStarSystem_RecipeImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        this.RebuildListOfFilteredImprovements();
        this.Dirty = true;
    }
}
#pragma warning restore 0067
