/*
 * Market stock of one named resource; its price and turn counters live as simulation properties on
 * the tradable. AddQuantity treats added stock as units sold to the market and removed stock as
 * units bought, updating the per-turn counters before the base changes Quantity. EndTurn rolls
 * those counters into last-turn values and applies the per-turn stock drift. GetValue prices a
 * multi-unit deal by applying each unit's effect to the resource and subcategory counters one at a
 * time, refreshing the category, summing the per-unit values and then restoring every counter it
 * changed.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;


public class TradableResource : Tradable
{
    #region Constructor

    public TradableResource(ulong uid, int quantity, TradableResourceDefinition tradableDefinition, StaticString resourceName)
        : base(uid, quantity, tradableDefinition)
    {
        this.ResourceName = resourceName;
        // The initial stock is recorded as sold to the market this turn.
        this.QuantitySoldThisTurn = quantity;
    }

    protected TradableResource()
    { }

    #endregion

    #region ISerializable

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.ResourceName = serializer.SerializeElement<StaticString>("ResourceName", this.ResourceName);
    }

    #endregion

    #region Properties

    public int StockIncreasePerTurn
    {
        get
        {
            return (int)this.GetPropertyValue(SimulationProperties.TradableResource.StockIncreasePerTurn);
        }
    }

    /// <summary>
    /// These counter getters read the computed simulation value and cast it to int, which truncates
    /// any fraction; the setters write the base value.
    /// </summary>
    public int QuantityBoughtThisTurn 
    { 
        get 
        {
            return (int)this.GetPropertyValue(SimulationProperties.TradableResource.QuantityBoughtThisTurn);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.TradableResource.QuantityBoughtThisTurn, value);
        }
    }

    public int QuantitySoldThisTurn
    {
        get
        {
            return (int)this.GetPropertyValue(SimulationProperties.TradableResource.QuantitySoldThisTurn);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.TradableResource.QuantitySoldThisTurn, value);
        }
    }

    public int QuantityBoughtLastTurn
    {
        get
        {
            return (int)this.GetPropertyValue(SimulationProperties.TradableResource.QuantityBoughtLastTurn);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.TradableResource.QuantityBoughtLastTurn, value);
        }
    }

    public int QuantitySoldLastTurn
    {
        get
        {
            return (int)this.GetPropertyValue(SimulationProperties.TradableResource.QuantitySoldLastTurn);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.TradableResource.QuantitySoldLastTurn, value);
        }
    }

    public int TurnsSinceLastTimeBought
    {
        get
        {
            return (int)this.GetPropertyValue(SimulationProperties.TradableResource.TurnsSinceLastTimeBought);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.TradableResource.TurnsSinceLastTimeBought, value);
        }
    }

    public int TurnsSinceLastTimeSold
    {
        get
        {
            return (int)this.GetPropertyValue(SimulationProperties.TradableResource.TurnsSinceLastTimeSold);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.TradableResource.TurnsSinceLastTimeSold, value);
        }
    }

    #endregion 

    #region Properties

    public float ChancesToRefill
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.TradableResource.ChancesToRefill);
        }
    }

    #endregion

    #region Methods

    public override float GetValue(TradableTransactionType transactionType, int quantity)
    {
        // A single unit costs exactly the current Value, with no simulation.
        if (quantity == 1)
            return this.Value;

        var tradingManagementService = Services.GetService<ITradingManagementService>();
        Diagnostics.Assert(tradingManagementService != null);

        TradableCategory tradableCategory;
        if (tradingManagementService.TryGetTradableCategory(this.Category.Name, out tradableCategory) == false)
            return this.Value * quantity;

        TradableSubCategory tradableSubCategory;
        if (tradingManagementService.TryGetTradableSubCategory(this.SubCategory.Name, out tradableSubCategory) == false)
            return this.Value * quantity;

        // The first unit is priced before any counter changes, and the loop adds one price per
        // further unit. For quantity 3 the loop runs for i = 1 and 2, so the result is the Value
        // now, plus the Value after one simulated unit, plus the Value after two. For quantity 0
        // or below the loop does not run and one unit's Value is returned.
        float result = this.Value;

        var saveQuantity = this.Quantity;

        if (transactionType == TradableTransactionType.Buy)
        {
            int saveTurnsSinceLastTimeBought = this.TurnsSinceLastTimeBought;
            int saveQuantityBoughtThisTurn = this.QuantityBoughtThisTurn;

            int saveCategoryTurnsSinceLastTimeBought = tradableSubCategory.TurnsSinceLastTimeBought;
            int saveCategoryQuantityBoughtThisTurn = tradableSubCategory.QuantityBoughtThisTurn;

            // Each simulated purchase marks the resource and subcategory as just bought and lowers
            // the stock, then refreshes the category so the next read of Value reflects the
            // changed counters.
            for (int i = 1; i < quantity; i++)
            {
                this.TurnsSinceLastTimeBought = 0;
                this.QuantityBoughtThisTurn++;
                this.Quantity--;

                tradableSubCategory.TurnsSinceLastTimeBought = 0;
                tradableSubCategory.QuantityBoughtThisTurn++;

                tradableCategory.Refresh(true);

                result += this.Value;
            }

            // The counters are restored so that pricing leaves no trace in the simulation;
            // Quantity is restored for both branches after the if.
            this.TurnsSinceLastTimeBought = saveTurnsSinceLastTimeBought;
            this.QuantityBoughtThisTurn = saveQuantityBoughtThisTurn;

            tradableSubCategory.TurnsSinceLastTimeBought = saveCategoryTurnsSinceLastTimeBought;
            tradableSubCategory.QuantityBoughtThisTurn = saveCategoryQuantityBoughtThisTurn;
        }
        else
        {
            int saveTurnsSinceLastTimeSold = this.TurnsSinceLastTimeSold;
            int saveQuantitySoldThisTurn = this.QuantitySoldThisTurn;

            int saveCategoryTurnsSinceLastTimeSold = tradableSubCategory.TurnsSinceLastTimeSold;
            int saveCategoryQuantitySoldThisTurn = tradableSubCategory.QuantitySoldThisTurn;

            // Sales mirror purchases: the stock rises and the sold counters change instead.
            for (int i = 1; i < quantity; i++)
            {
                this.TurnsSinceLastTimeSold = 0;
                this.QuantitySoldThisTurn++;
                this.Quantity++;

                tradableSubCategory.TurnsSinceLastTimeSold = 0;
                tradableSubCategory.QuantitySoldThisTurn++;

                tradableCategory.Refresh(true);

                result += this.Value;
            }

            this.TurnsSinceLastTimeSold = saveTurnsSinceLastTimeSold;
            this.QuantitySoldThisTurn = saveQuantitySoldThisTurn;

            tradableSubCategory.TurnsSinceLastTimeSold = saveCategoryTurnsSinceLastTimeSold;
            tradableSubCategory.QuantitySoldThisTurn = saveCategoryQuantitySoldThisTurn;
        }

        this.Quantity = saveQuantity;
        // This second refresh makes Value match the restored counters and stock.
        tradableCategory.Refresh(true);

        return result;
    }
    #endregion

    #region Properties

    public StaticString ResourceName { get; set; }

    public override bool DisposeWhenBought
    {
        get
        {
            return false;
        }
    }

    #endregion

    #region Methods

    public override void InitializeValue()
    {
        var value = this.Definition.GetTradableBaseValue(this.ResourceName);
        this.BaseValue = value;

        if (this.ValueLastTurn <= 0)
            this.ValueLastTurn = value;

        this.Refresh(false);
    }

    public override void EndTurn(int turn)
    {
        base.EndTurn(turn);

        // Last-turn counters are copied before this turn's counters are reset.
        this.QuantityBoughtLastTurn = this.QuantityBoughtThisTurn;
        this.QuantitySoldLastTurn = this.QuantitySoldThisTurn;

        // A turn with any purchase resets the bought count; otherwise the turns-since counter
        // grows by one. Sales below follow the same rule.
        if (this.QuantityBoughtThisTurn > 0)
            this.QuantityBoughtThisTurn = 0;
        else
            this.TurnsSinceLastTimeBought++;

        if (this.QuantitySoldThisTurn > 0)
            this.QuantitySoldThisTurn = 0;
        else
            this.TurnsSinceLastTimeSold++;

        // Drift runs after the reset, so through AddQuantity it counts toward the new turn:
        // positive drift as sales, negative drift as purchases.
        if (this.StockIncreasePerTurn > 0)
        {
            this.AddQuantity(this.StockIncreasePerTurn);
        }
        else if (this.StockIncreasePerTurn < 0)
        {
            // Negative drift removes at most the current stock; for example, Quantity 3 with a
            // drift of -5 removes 3 and leaves 0.
            var quantity = Math.Min(this.Quantity, -this.StockIncreasePerTurn);
            this.AddQuantity(-quantity);
        }
    }

    public override void AddQuantity(int addedQuantity)
    {
        // Example: +4 adds 4 to the units sold this turn, while -4 subtracts -4 and so adds 4 to
        // the units bought this turn. Zero falls to the else branch, which leaves the bought count
        // unchanged but still resets TurnsSinceLastTimeBought.
        if (addedQuantity > 0)
        {
            this.QuantitySoldThisTurn += addedQuantity;
            this.TurnsSinceLastTimeSold = 0;
        }
        else
        {
            this.QuantityBoughtThisTurn -= addedQuantity;
            this.TurnsSinceLastTimeBought = 0;
        }

        base.AddQuantity(addedQuantity);
    }

    public override bool TryAllocateTo(Empire empire, int quantity, GameEntityGUID generatedGUID, NodePosition contextPosition)
    {
        // The stock is reduced and counted as bought before the transfer, and that reduction stays
        // whether or not a treasury exists or the transfer succeeds.
        this.AddQuantity(-quantity);

        var departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury != null)
        {
            return departmentOfTheTreasury.TryTransferResources(empire, this.ResourceName, quantity);
        }

        return false;
    }

    public override string GetReferenceName()
    {
        return this.ResourceName;
    }

    public override bool CanStack(Tradable other)
    {
        var otherTradableResource = other as TradableResource;
        if (otherTradableResource == null)
            return false;

        // Stacks only with another resource tradable that has the same category name and the same
        // resource name.
        if (otherTradableResource.Category.Name != this.Category.Name)
            return false;

        if (otherTradableResource.ResourceName != this.ResourceName)
            return false;

        return true;
    }

    #endregion
}
