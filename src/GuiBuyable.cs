/*
 * Abstract base for marketplace entries the player can buy. The constructor stores the tradable,
 * takes a weak reference to the trading service, and builds a History list from the tradable's
 * snapshots plus one for the current turn. Prices go through the trading service as Buyout
 * transactions for the player's empire, using the value each subclass computes in GetTradableValue
 * for a given quantity.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public abstract class GuiBuyable : GuiWrapper, IGuiTradable
{
    #region Fields
    /// <summary>
    /// Held weakly. Each price getter checks both the reference and its Target, and returns 0 after
    /// logging when either is null.
    /// </summary>
    protected WeakReference<ITradingManagementService> tradingManagementService;
    #endregion


    #region Constructor
    public GuiBuyable(Tradable tradable)
        : base(tradable.Name)
    {
        this.Tradable = tradable;
        Gui.AssertNotNull(this.Tradable);

        this.tradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();

        // begin history stuffs.
        History = new List<TradableSnapshot>();
        // The snapshots are copied into a new list, so adding the current-turn snapshot below
        // leaves Tradable.History unchanged.
        foreach (TradableSnapshot tradableSnapshot in this.Tradable.History)
        {
            History.Add(tradableSnapshot);
        }
        // add a snapshot for the current turn.
        this.History.Add(new TradableSnapshot(this.Tradable, Gui.Game.Turn));
        // end history stuffs.
    }
    #endregion


    #region IGuiTradable Members

    public Tradable Tradable { get; private set; }

    public virtual int Quantity
    {
        get 
        {
            Gui.AssertNotNull(this.Tradable);
            return this.Tradable.Quantity;
        }
    }

    public float Demand
    {
        get
        {
            Gui.AssertNotNull(this.Tradable);
            return this.Tradable.Demand;
        }
    }

    public float UnitPrice
    {
        get 
        {
            // Prices one unit in empire money, the same path as GetTotalPrice(1, EmpireMoney).
            if ((this.tradingManagementService == null) || (this.tradingManagementService.Target == null))
            {
                Gui.LogError("Trying to get get unit price for {0} but the trading management service is null.", this.Name);
                return 0;
            }

            return tradingManagementService.Target.GetTradablePrice(
                TradableTransactionType.Buyout,
                DepartmentOfTheTreasury.Resources.EmpireMoney,
                Gui.PlayerEmpire,
                this.GetTradableValue(1));
        }
    }

    public float Tendancy
    {
        get
        {
            // Change in value since last turn: a value of 12 after 10 gives 2, and the result is
            // negative when the value fell.
            return this.Tradable.Value - this.Tradable.ValueLastTurn;
        }
    }
    #endregion

    #region IGuiWrapper Members

    public override string Category
    {
        get { return "CategoryTradable"; }
    }

    public override string TooltipClass
    {
        get
        {
            return "Tradable";
        }
    }

    public virtual object TooltipTarget
    {
        get
        {
            return this.Tradable;
        }
    }

    public virtual bool ShowSmallIcon
    {
        get
        {
            return false;
        }
    }

    public virtual bool ShowInspectButton
    {
        get
        {
            return false;
        }
    }

    public List<TradableSnapshot> History { get; private set; }
    #endregion

    #region Utilities
    public float GetTotalPrice(int quantity, StaticString currency)
    {
        // The quantity goes through GetTradableValue first, then the service prices that value in
        // the given currency.
        if ((this.tradingManagementService == null) || (this.tradingManagementService.Target == null))
        {
            Gui.LogError("Trying to get get unit price for {0} but the trading management service is null.", this.Name);
            return 0;
        }

        return tradingManagementService.Target.GetTradablePrice(
                TradableTransactionType.Buyout,
                currency,
                Gui.PlayerEmpire,
                this.GetTradableValue(quantity));
    }
    #endregion

    #region Protected abstract methods
    /// <summary>
    /// Subclasses turn a quantity into the tradable value that the trading service prices.
    /// </summary>
    protected abstract float GetTradableValue(int quantity);
    #endregion
}
