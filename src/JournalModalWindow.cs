/*
 * Shows end-of-game summaries in a sortable table, optionally hiding modded games, and returns to
 * the main menu on right-click or exit. Load binds the table to the "EndGameSummaryTable" element,
 * sorts by date first and subscribes to the table's filter change and the wrapper service's
 * summary collection change; Unload undoes each step. Those events, the modded toggle and
 * OnBeginShow only set Dirty, and Refresh rebuilds the rows from the service, fills the table,
 * swaps in the no-data label when no row is visible and shows loading feedback until the service
 * has finished loading summaries.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Object = UnityEngine.Object;
using Application = Cyrotor.Unity.Framework.Application;
using Cyrotor.Extensions;
using Cyrotor.Unity.Input;

#endregion

#pragma warning disable 0067

public class JournalModalWindow : GuiModalWindow
{
    #region Fields

    public GuiTable EndGameSummaryGuiTable;

    public AgePrimitiveLabel NoDataAvailableLabel;

    public AgeControlToggle ModToggle;

    public AgeTransform LoadingFeedback;
    private TableGuiElement tableGuiElement;

    private IGuiWrapperProviderService guiWrapperProviderService;

    /// <summary>
    /// Reused buffer of rows handed to the table, cleared and refilled on each Refresh.
    /// </summary>
    private List<object> endGameSummaryObjectList = new List<object>();

    #endregion

    #region Methods

    public override bool HandleInput(StaticString inputAction)
    {
        // Returns true to consume these two actions; any other input falls through to the caller.
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            Gui.GuiService.HideWindow(this);
            Gui.GuiService.ShowWindow<MainMenuScreen>();
            return true;
        }

        return false;
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        this.tableGuiElement = Gui.GetGuiElement("EndGameSummaryTable") as TableGuiElement;
        Gui.AssertNotNull(this.tableGuiElement);

        this.EndGameSummaryGuiTable.Bind(base.gameObject, this.tableGuiElement, true, true, false, false);
        this.EndGameSummaryGuiTable.SetFirstSort("Date");
        this.EndGameSummaryGuiTable.FilterChange += GuiTable_FilterChange;

        guiWrapperProviderService = Gui.GuiWrapperProviderService;
        Gui.AssertNotNull(guiWrapperProviderService);
        guiWrapperProviderService.EndGameSummariesCollectionChange += GuiWrapperProviderService_EndGameSummariesCollectionChange;
    }

    protected override void Unload()
    {
        this.EndGameSummaryGuiTable.FilterChange -= GuiTable_FilterChange;
        this.EndGameSummaryGuiTable.Unbind();
        this.tableGuiElement = null;

        if (this.guiWrapperProviderService != null)
        {
            this.guiWrapperProviderService.EndGameSummariesCollectionChange -= this.GuiWrapperProviderService_EndGameSummariesCollectionChange;
            this.guiWrapperProviderService = null;
        }

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.EndGameSummaryGuiTable.BeginShow();

        bool isJournalShowModdedGamesApplied;
        // On first use the default true is written to the registry, so modded games are shown
        // until the player turns them off.
        if (!Application.Registry.TryGetValue(GameApplication.Registers.JournalShowModdedGames, out isJournalShowModdedGamesApplied))
        {
            isJournalShowModdedGamesApplied = true;
            Application.Registry.SetValue(GameApplication.Registers.JournalShowModdedGames, isJournalShowModdedGamesApplied);
        }

        this.ModToggle.State = isJournalShowModdedGamesApplied;

        this.Dirty = true;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        this.EndGameSummaryGuiTable.BeginHide();
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.EndGameSummaryGuiTable.EndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.endGameSummaryObjectList.Clear();

        foreach (var guiEndGameSummary in Gui.GuiWrapperProviderService.GuiEndGameSummaries)
        {
            // Filter rows admitted for display.
            bool showModdedGames = Application.Registry.GetValue(GameApplication.Registers.JournalShowModdedGames, true);
            // The setting is read per summary with true as default, matching the value OnBeginShow
            // writes when none is stored.
            if (!showModdedGames && guiEndGameSummary.EndGameSummary.IsModded)
                continue;

            this.endGameSummaryObjectList.Add(guiEndGameSummary);
        }

        this.EndGameSummaryGuiTable.Refresh(this.endGameSummaryObjectList);

        // Visible rows are counted after the table refresh rather than using the list size, so an
        // empty visible table shows the no-data label instead.
        if(this.EndGameSummaryGuiTable.LinesTable.GetVisibleChildrenCount() > 0)
        {
            this.EndGameSummaryGuiTable.LinesTable.Visible = true;
            this.NoDataAvailableLabel.Visible = false;
        }
        else
        {
            this.EndGameSummaryGuiTable.LinesTable.Visible = false;
            this.NoDataAvailableLabel.Visible = true;
        }

        // The feedback stays visible while the service is still loading summaries, alongside any
        // rows already shown.
        this.LoadingFeedback.Visible = !this.guiWrapperProviderService.HasFinishedLoadingEndGameSummaries;
    }

    #endregion

    #region Callbacks

    private void GuiWrapperProviderService_EndGameSummariesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void OnToggleShowModdedGamesCb(GameObject obj)
    {
        // The toggle state is saved at once, so the choice holds when the window reopens; Dirty
        // reapplies the filter.
        Application.Registry.SetValue(GameApplication.Registers.JournalShowModdedGames, ModToggle.State);
        this.Dirty = true;
    }

    private void GuiTable_FilterChange(object sender, EventArgs e)
    {
        // Filter changes while hidden are ignored, since OnBeginShow sets Dirty anyway.
        if (this.Shown)
        {
            this.Dirty = true;
        }
    }
    #endregion
}
#pragma warning restore 0067
