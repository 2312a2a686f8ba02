/*
 * Coordinates the marketplace's sub-panels. OnGameCreated takes the trading and end-turn services
 * as weak references, loads each sub-panel and binds them to the player empire's GUI wrapper, and
 * OnGameReleasing undoes this. The shown event handlers only set dirty flags. Refresh calls
 * RefreshNow on the four panels and schedules an interaction refresh. SpecificUpdate then enables
 * the panel and its salable and buyable parts from the client state. Showing and hiding also add
 * and remove a tutorial key named after the type.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Marketplace panel that forwards binding, showing, hiding and refreshing to its four sub-panels,
/// and gates interaction on the client state.
/// </summary>
public class MarketplacePanel : GuiPanel
{
    public static readonly int TradableQuantityMinimum = 1;

    public static readonly int TradableQuantityMultiplierOnCtrlClick = 5;

    public MarketplaceSalableItemsPanel SalableItemsPanel;

    public MarketplaceTaxesPanel TaxesPanel;

    public MarketplaceExchangeInformationsPanel ExchangeInformationsPanel;

    public MarketplaceBuyableItemsPanel BuyableItemsPanel;

    public MarketplaceAdBanner AdsBanner;

    public MarketplaceEventsBanner EventsBanner;

    /// <summary>
    /// Backing field of InspectedGuiEmpire; assign through the property so the Refreshed handler
    /// moves with the empire.
    /// </summary>
    private GuiEmpire inspectedGuiEmpire;

    /// <summary>
    /// The services are held as weak references; subscription changes are skipped when the
    /// referenced target is gone.
    /// </summary>
    private WeakReference<ITradingManagementService> tradingManagementService;

    /// <summary>
    /// Backing field of EndTurnService; assign through the property so the client state handler is
    /// attached and detached with it.
    /// </summary>
    private WeakReference<IEndTurnService> privateEndTurnService;

    private DepartmentOfCommerce departmentOfCommerce;

    public bool DirtyInteraction { get; set; }

    /// <summary>
    /// Read afresh on each access from the current game client state; the buyable panel queries it
    /// through its MarketplacePanel reference.
    /// </summary>
    public bool AllowInteraction => Gui.GuiGameWindowService.IsClientStateReady(Gui.GuiGameWindowService.CurrentGameClientStateType);

    private GuiEmpire InspectedGuiEmpire
    {
        get
        {
            return inspectedGuiEmpire;
        }
        set
        {
            // Removing the handler first keeps the previous empire's Refreshed event from still
            // reaching this panel after rebinding.
            if (inspectedGuiEmpire != null)
            {
                inspectedGuiEmpire.Empire.Refreshed -= InspectedGuiEmpire_Refreshed;
            }
            inspectedGuiEmpire = value;
            if (inspectedGuiEmpire != null)
            {
                inspectedGuiEmpire.Empire.Refreshed += InspectedGuiEmpire_Refreshed;
            }
        }
    }

    private WeakReference<ITradingManagementService> TradingManagementService
    {
        get
        {
            return tradingManagementService;
        }
        set
        {
            // The three handlers detach and attach together, so category updates, owner changes
            // and tax changes share one subscription state.
            if (tradingManagementService != null && tradingManagementService.Target != null)
            {
                tradingManagementService.Target.TradableCategoryUpdated -= TradingManagementService_TradableCategoryUpdated;
                tradingManagementService.Target.OwnerChanged -= TradingManagementService_OwnerChanged;
                tradingManagementService.Target.TaxValueChanged -= TradingManagementService_TaxValueChanged;
            }
            tradingManagementService = value;
            if (tradingManagementService != null && tradingManagementService.Target != null)
            {
                tradingManagementService.Target.TradableCategoryUpdated += TradingManagementService_TradableCategoryUpdated;
                tradingManagementService.Target.OwnerChanged += TradingManagementService_OwnerChanged;
                tradingManagementService.Target.TaxValueChanged += TradingManagementService_TaxValueChanged;
            }
        }
    }

    private WeakReference<IEndTurnService> EndTurnService
    {
        get
        {
            return privateEndTurnService;
        }
        set
        {
            // Same detach-then-attach pattern for the client state change that AllowInteraction
            // depends on.
            if (privateEndTurnService != null && privateEndTurnService.Target != null)
            {
                privateEndTurnService.Target.GameClientStateChange -= IEndTurnService_GameClientStateChange;
            }
            privateEndTurnService = value;
            if (privateEndTurnService != null && privateEndTurnService.Target != null)
            {
                privateEndTurnService.Target.GameClientStateChange += IEndTurnService_GameClientStateChange;
            }
        }
    }

    private DepartmentOfCommerce DepartmentOfCommerce
    {
        get
        {
            return departmentOfCommerce;
        }
        set
        {
            departmentOfCommerce = value;
        }
    }

    public static class TradableCategoryNames
    {
        public static readonly StaticString TradableCategoryResourceLuxury = "TradableCategoryResourceLuxury";

        public static readonly StaticString TradableCategoryResourceStrategic = "TradableCategoryResourceStrategic";

        public static readonly StaticString TradableCategoryHero = "TradableCategoryHero";

        public static readonly StaticString TradableCategoryShip = "TradableCategoryShip";
    }

    /// <summary>
    /// Plain click adds 1, Ctrl+click adds 5, and Shift+click adds the whole stock, for example 12
    /// when totalStock is 12. Ctrl wins when both keys are held.
    /// </summary>
    public static int GetQuantityToAddFromClick(int totalStock)
    {
        int quantity = 1;
        if (Input.IsControlKeyDown())
        {
            quantity *= TradableQuantityMultiplierOnCtrlClick;
        }
        else if (Input.IsShiftKeyDown())
        {
            // With Shift and an empty stock the result is 0, so the click adds nothing.
            quantity *= totalStock;
        }
        return quantity;
    }

    /// <summary>
    /// Empires with direct marketplace access pass at once; otherwise any valid buyable section is
    /// enough. The sections are checked against the player empire, not the empire passed in, and
    /// failures collect in failureInfos.
    /// </summary>
    public bool IsAccessible(Empire empire, out List<FailureInfo> failureInfos)
    {
        // The list is created even on early success, so callers receive an empty list rather than
        // null.
        failureInfos = new List<FailureInfo>();
        if (empire.HasAccessToMarketplace)
        {
            return true;
        }
        // Reads the sections the buyable panel built in its last Refresh; before any refresh the
        // list is empty and this returns false.
        foreach (IGuiTradableSection availableGuiTradableSection in BuyableItemsPanel.AvailableGuiTradableSections)
        {
            if (availableGuiTradableSection.IsValid(Gui.PlayerEmpire, failureInfos))
            {
                return true;
            }
        }
        return false;
    }

    public void OnGameCreated()
    {
        // Assigning through the properties subscribes this panel to the trading service's three
        // events and the end-turn client state event.
        TradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();
        EndTurnService = Services.GetServiceWeakRef<IEndTurnService>();
        SalableItemsPanel.Load();
        TaxesPanel.Load();
        ExchangeInformationsPanel.Load();
        BuyableItemsPanel.Load();
        // Binding comes after Load and gives each sub-panel its inspected empire; the buyable and
        // exchange panels mark themselves dirty.
        BindGuiInspectedEmpire(Gui.PlayerEmpire);
    }

    /// <summary>
    /// Undoes OnGameCreated; clearing the services also detaches their event handlers.
    /// </summary>
    public void OnGameReleasing()
    {
        SalableItemsPanel.Unload();
        TaxesPanel.Unload();
        ExchangeInformationsPanel.Unload();
        BuyableItemsPanel.Unload();
        // Clearing the inspected empire also removes its Refreshed handler through the property
        // setter.
        UnbindGuiInspectedEmpire();
        TradingManagementService = null;
        EndTurnService = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        SalableItemsPanel.Show(true);
        TaxesPanel.Show(true);
        ExchangeInformationsPanel.Show(true);
        BuyableItemsPanel.Show(true);
        EventsBanner.Show(true);
        ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialService);
        // Adds the type name as a tutorial key while the panel is shown; OnEndHide removes the
        // same key.
        tutorialService.AddKey(GetType().ToString());
        base.Dirty = true;
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        // The events banner hides first, the reverse of OnBeginShow, where it is shown last.
        EventsBanner.Hide(true);
        SalableItemsPanel.Hide(true);
        TaxesPanel.Hide(true);
        ExchangeInformationsPanel.Hide(true);
        BuyableItemsPanel.Hide(true);
        ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialService);
        tutorialService.RemoveKey(GetType().ToString());
    }

    /// <summary>
    /// A content refresh always schedules an interaction refresh, which SpecificUpdate runs on a
    /// later update.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        SalableItemsPanel.RefreshNow();
        TaxesPanel.RefreshNow();
        ExchangeInformationsPanel.RefreshNow();
        BuyableItemsPanel.RefreshNow();
        DirtyInteraction = true;
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        if (DirtyInteraction)
        {
            // Cleared before refreshing so a flag set during the refresh is still seen on the next
            // update.
            DirtyInteraction = false;
            RefreshInteraction();
        }
    }

    private void BindGuiInspectedEmpire(Empire empire)
    {
        // A null empire leaves the panel fully unbound rather than half bound.
        if (empire == null)
        {
            Gui.LogError("Trying to bind a null empire in the Marketplace Screen.");
            UnbindGuiInspectedEmpire();
            return;
        }
        // Replacing the inspected empire moves the Refreshed subscription to the new empire.
        InspectedGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
        Gui.AssertNotNull(InspectedGuiEmpire);
        // Looked up from the wrapper's empire, so it matches the empire the sub-panels are bound
        // to.
        DepartmentOfCommerce = InspectedGuiEmpire.Empire.GetAgency<DepartmentOfCommerce>();
        Gui.AssertNotNull(DepartmentOfCommerce);
        // Each sub-panel gets the same wrapper and a reference back to this panel, which the
        // buyable panel uses for AllowInteraction.
        SalableItemsPanel.Bind(this, InspectedGuiEmpire);
        TaxesPanel.Bind(this, InspectedGuiEmpire);
        ExchangeInformationsPanel.Bind(this, InspectedGuiEmpire);
        BuyableItemsPanel.Bind(this, InspectedGuiEmpire);
    }

    private void UnbindGuiInspectedEmpire()
    {
        // Setting the property to null detaches the Refreshed handler from the old empire before
        // the sub-panels drop their references.
        InspectedGuiEmpire = null;
        DepartmentOfCommerce = null;
        SalableItemsPanel.Unbind();
        TaxesPanel.Unbind();
        ExchangeInformationsPanel.Unbind();
        BuyableItemsPanel.Unbind();
    }

    private void RefreshInteraction()
    {
        // Enables this panel from the client state, then lets the salable and buyable panels
        // recompute theirs; the buyable one reads AllowInteraction again.
        base.AgeTransform.Enable = AllowInteraction;
        SalableItemsPanel.RefreshInteraction();
        BuyableItemsPanel.RefreshInteraction();
    }

    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        // A null player empire unbinds directly, without the error that BindGuiInspectedEmpire
        // would log.
        if (playerEmpire == null)
        {
            UnbindGuiInspectedEmpire();
            return;
        }
        BindGuiInspectedEmpire(playerEmpire);
        // Both flags are raised so content and interaction follow the new empire.
        base.Dirty = true;
        DirtyInteraction = true;
    }

    private void InspectedGuiEmpire_Refreshed(object sender)
    {
        // An empire refresh marks only interaction dirty; content waits for another trigger.
        DirtyInteraction = true;
    }

    private void TradingManagementService_TradableCategoryUpdated(object sender, TradableCategoryUpdatedEventArgs e)
    {
        // Market category changes reach both content and interaction.
        base.Dirty = true;
        DirtyInteraction = true;
    }

    private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Client state drives AllowInteraction, so interaction is rescheduled along with content.
        base.Dirty = true;
        DirtyInteraction = true;
    }

    private void TradingManagementService_OwnerChanged(object sender, System.EventArgs e)
    {
        // A new market owner redraws content and rechecks interaction.
        base.Dirty = true;
        DirtyInteraction = true;
    }

    private void TradingManagementService_TaxValueChanged(object sender, System.EventArgs e)
    {
        // A tax change redraws content and rechecks interaction.
        base.Dirty = true;
        DirtyInteraction = true;
    }
}
