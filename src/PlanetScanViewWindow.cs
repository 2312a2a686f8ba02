/*
 * Shows details for the planet that has focus when the window opens. Load fetches the window's gui
 * element and the databases for planet base stats and stat modifiers. OnBeginShow reads the
 * focused planet, picks its base stats by type with a fallback, gathers the modifiers matching its
 * tags and seeds a Random from its position. It then fills the left and right category tables and
 * the remains table through per-item callbacks. Next and Previous move to another planet through
 * PlanetScreen.CyclePlanetHelper.
 */
#region #USINGS

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Input;
using Object = UnityEngine.Object;

#endregion

public class PlanetScanViewWindow : GuiScanViewWindow
{
    #region Editor Data

    public AgeTransform PlanetStatsCategoryItemsTableLeft;
    
    public AgeTransform PlanetStatsCategoryItemsTableRight;
    
    public Transform PlanetStatsCategoryItemPrefab;
    
    public AgeTransform PlanetRemainsItemsTable;
    
    public Transform PlanetRemainsItemPrefab;

    #endregion

    #region Fields

    private PlanetScanViewWindowGuiElement planetScanViewWindowGuiElement;
    
    private Cyrotor.Unity.Framework.IDatabase<GuiPlanetTypeBaseStats> guiPlanetTypeBaseStatsDatabase;

    private Cyrotor.Unity.Framework.IDatabase<GuiPlanetStatsModifier> guiPlanetStatsModifierDatabase;

    /// <summary>
    /// Rebuilt on each show from the focused planet's tags.
    /// </summary>
    private List<GuiPlanetStatsModifier> guiPlanetStatsModifiers = new List<GuiPlanetStatsModifier>();

    #endregion

    #region Properties

    /// <summary>
    /// Seeded from the planet's position in OnBeginShow, so reopening the same planet replays the
    /// same sequence.
    /// </summary>
    public System.Random Random { get; private set; }

    public Planet Planet { get; private set; }

    public GuiPlanetTypeBaseStats GuiPlanetTypeBaseStats { get; private set; }

    public List<GuiPlanetStatsModifier> GuiPlanetStatsModifiers
    {
        get
        {
            return this.guiPlanetStatsModifiers;
        }
    }

    #endregion

    #region IInputHandler

    public override bool HandleInput(StaticString inputAction)
    {
        // The base handles Exit and RightClick first, so they take precedence over planet cycling.
        if (base.HandleInput(inputAction))
        {
            return true;
        }

        if (inputAction == InputAction.Next || inputAction == InputAction.Previous)
        {
            var viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
            // The boolean chooses the direction: true for Next, false for Previous.
            PlanetScreen.CyclePlanetHelper(viewService, this.Planet, inputAction == InputAction.Next);
            return true;
        }
        
        return false;
    }

    #endregion

    #region GuiWindow

    protected override IEnumerator Load()
    {
        yield return base.Load();

        // The element is looked up by the runtime type name, and the assertion flags a missing
        // one.
        this.planetScanViewWindowGuiElement = Gui.GetGuiElement(this.GetType().ToString()) as PlanetScanViewWindowGuiElement;

        Gui.AssertNotNull(this.planetScanViewWindowGuiElement);

        this.guiPlanetTypeBaseStatsDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<GuiPlanetTypeBaseStats>(true);
        
        this.guiPlanetStatsModifierDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<GuiPlanetStatsModifier>(true);
    }

    protected override void Unload()
    {
        this.guiPlanetTypeBaseStatsDatabase = null;
        this.guiPlanetStatsModifierDatabase = null;
        this.planetScanViewWindowGuiElement = null;

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // The focused planet is read on each show, so the window always shows the current focus.
        this.Planet = Gui.GuiGameWindowService.FocusedPlanet;

        this.GuiPlanetTypeBaseStats = this.guiPlanetTypeBaseStatsDatabase.GetValue(
            this.Planet.Type,
            null);

        // An unknown planet type logs an error and falls back to the "PlanetTypeTerran" entry.
        if (this.GuiPlanetTypeBaseStats == null)
        {
            Gui.LogError("Could not find GuiPlanetTypeBaseStats named '{0}'", this.Planet.Type);
            this.GuiPlanetTypeBaseStats = this.guiPlanetTypeBaseStatsDatabase.GetValue(
                "PlanetTypeTerran",
                null);
        }

        // Cleared first, so modifiers from the previously shown planet do not carry over.
        this.guiPlanetStatsModifiers.Clear();
        
        var tags = this.Planet.GetTags();

        for (int i = 0; i < tags.Length; i++)
        {
            // Tags with no database entry are skipped; a tag that appears twice adds its modifier
            // twice.
            var guiPlanetStatsModifier = this.guiPlanetStatsModifierDatabase.GetValue(tags[i], null);
            
            if (guiPlanetStatsModifier != null)
            {
                this.guiPlanetStatsModifiers.Add(guiPlanetStatsModifier);
            }
        }

        // The seed is the node index times 1000 plus the orbit: node 3, orbit 2 gives 3002.
        this.Random = new System.Random(
            (this.Planet.StarSystemNode.NodePosition.NodeIndex * 1000) + this.Planet.Orbit);

        // The table reserves one child per left-hand category, and RefreshChildrenIList then
        // passes each category with its index to RefreshCategoryItem.
        this.PlanetStatsCategoryItemsTableLeft.ReserveChildren(
            this.planetScanViewWindowGuiElement.CategoriesOnTheLeft.Count,
            this.PlanetStatsCategoryItemPrefab,
            "PlanetStatsCategoryItem");

        this.PlanetStatsCategoryItemsTableLeft.RefreshChildrenIList<PlanetScanViewWindowGuiElement.PlanetStatsCategory>(
            this.planetScanViewWindowGuiElement.CategoriesOnTheLeft,
            this.RefreshCategoryItem);

        this.PlanetStatsCategoryItemsTableRight.ReserveChildren(
            this.planetScanViewWindowGuiElement.CategoriesOnTheRight.Count,
            this.PlanetStatsCategoryItemPrefab,
            "PlanetStatsCategoryItem");

        this.PlanetStatsCategoryItemsTableRight.RefreshChildrenIList<PlanetScanViewWindowGuiElement.PlanetStatsCategory>(
            this.planetScanViewWindowGuiElement.CategoriesOnTheRight,
            this.RefreshCategoryItem);

        // The remains table is sized to the planet's remains, refreshed through RefreshRemainsItem
        // and then arranged once.
        this.PlanetRemainsItemsTable.ReserveChildren(
            this.Planet.Remains.Count,
            this.PlanetRemainsItemPrefab,
            "PlanetRemainsItem");

        this.PlanetRemainsItemsTable.RefreshChildrenIList<Remains>(
            this.Planet.Remains,
            this.RefreshRemainsItem);

        this.PlanetRemainsItemsTable.ArrangeChildren(false);
    }

    /// <summary>
    /// Serves both category tables; the item's parent transform tells which table it belongs to.
    /// </summary>
    private void RefreshCategoryItem(
        AgeTransform tableItem,
        PlanetScanViewWindowGuiElement.PlanetStatsCategory category,
        int index)
    {
        var planetStatsCategoryItem = tableItem.GetComponent<PlanetStatsCategoryItem>();
        
        // An item without the component is not refreshed, but its table is still arranged.
        if (planetStatsCategoryItem != null)
        {
            planetStatsCategoryItem.Refresh(category, this);
        }

        // Re-arranges the table that holds the item.
        var table = tableItem.transform.parent == this.PlanetStatsCategoryItemsTableRight.transform
            ? this.PlanetStatsCategoryItemsTableRight
            : this.PlanetStatsCategoryItemsTableLeft;
        // The table is arranged after each item, so the layout stays right as items are filled.
        table.ArrangeChildren(false);
    }

    private void RefreshRemainsItem(AgeTransform tableItem, Remains remains, int index)
    {
        var planetRemainsItem = tableItem.GetComponent<PlanetRemainsItem>();

        // Items that lack the component are left as they are.
        if (planetRemainsItem != null)
        {
            planetRemainsItem.Refresh(remains);
        }
    }

    #endregion
}
