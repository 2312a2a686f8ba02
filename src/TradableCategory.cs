/*
 * Groups the tradables of one category into subcategories and wraps a simulation object that
 * carries the category's limits and demand. Adding a tradable first tries to stack it onto a
 * matching one in its subcategory. Otherwise it takes a free slot while the category is below its
 * maximum count. When full, it replaces the lowest-valued tradable, but only if the newcomer's
 * value is higher. That value is found by attaching the tradable to its subcategory for a moment
 * and detaching it again. Load attaches the subcategories as simulation children and must run
 * before the category's values are meaningful; EndTurn and LoadGame pass on to every subcategory.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

public class TradableCategory : SimulationObjectWrapper
{
    private static readonly StaticString ReadonlyClass = (StaticString)"ClassTradableCategory";
    /// <summary>
    /// Created once, on first access to TradableSubCategories, as a read-only view over the list
    /// below.
    /// </summary>
    private ReadOnlyCollection<TradableSubCategory> readOnlyTradableSubCategories;
    private List<TradableSubCategory> tradableSubCategories = new List<TradableSubCategory>();

    /// <summary>
    /// BuildSimulationObject reads Definition, so Definition is assigned first; one
    /// TradableSubCategory is created per subcategory definition, in definition order.
    /// </summary>
    public TradableCategory(TradableCategoryDefinition definition)
        : base(definition.Name)
    {
        this.Definition = definition;
        this.BuildSimulationObject();

        IDatabase<TradableSubCategoryDefinition> databaseTradableSubCategory = Databases.GetDatabase<TradableSubCategoryDefinition>(false);
        Game.AssertNotNull(databaseTradableSubCategory);
        for (int i = 0; i < this.Definition.SubCategories.Length; ++i)
        {
            TradableSubCategory tradableSubCategory = new TradableSubCategory(this.Definition.SubCategories[i]);
            this.tradableSubCategories.Add(tradableSubCategory);
        }
    }

    // For serialization
    public TradableCategory()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Definition is stored as a database reference and looked up again on load; the
        // subcategories, with their tradables, are written inline under the element name
        // "Tradables".
        this.Definition = (TradableCategoryDefinition)serializer.SerializeElement<DatabaseElementSerializer<TradableCategoryDefinition>>("TradableCategoryDefinitionReference", new DatabaseElementSerializer<TradableCategoryDefinition>(this.Definition, Databases.GetDatabase<TradableCategoryDefinition>(false)));
        this.tradableSubCategories = serializer.SerializeElement<TradableSubCategory>("Tradables", this.tradableSubCategories, SerializationOption.Inline);
    }

    /// <summary>
    /// Gets the maximum tradable count.
    /// </summary>
    /// <value>The maximum tradable count.</value>
    public int MaximumTradableCount
    {
        get
        {
            // Math.Round uses its default midpoint rule here, so 2.5 becomes 2 while 2.6 becomes
            // 3.
            return (int)System.Math.Round((double)this.GetPropertyValue(SimulationProperties.TradableCategory.MaximumCount));
        }
    }

    /// <summary>
    /// Gets the tradable count.
    /// </summary>
    /// <value>The tradable count.</value>
    public int TradableCount
    {
        // Sums the counts of all subcategories, so the cap applies to the category as a whole, not
        // to each subcategory.
        get
        {
            int count = 0;
            for (int i = 0; i < this.tradableSubCategories.Count; ++i)
            {
                count += this.tradableSubCategories[i].Count;
            }

            return count;
        }
    }

    /// <summary>
    /// Gets the demand for the current tradable category.
    /// </summary>
    public float Demand
    {
        // Read from the tradable Demand property on the category's own simulation object.
        get
        {
            return this.GetPropertyValue(SimulationProperties.Tradable.Demand);
        }
    }

    /// <summary>
    /// Gets or sets the demand from last turn
    /// </summary>
    public float DemandLastTurn
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Tradable.DemandLastTurn);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.Tradable.DemandLastTurn, value);
        }
    }

    /// <summary>
    /// Gets the tradables.
    /// </summary>
    /// <value>The tradables.</value>
    public IEnumerable<Tradable> Tradables
    {
        // Lazily walks subcategories in list order and yields each one's tradables in their stored
        // order.
        get
        {
            for (int tradableSubCategoryIndex = 0; tradableSubCategoryIndex < this.TradableSubCategories.Count; ++tradableSubCategoryIndex)
            {
                for (int tradableIndex = 0; tradableIndex < this.TradableSubCategories[tradableSubCategoryIndex].Tradables.Count; ++tradableIndex)
                {
                    yield return this.TradableSubCategories[tradableSubCategoryIndex].Tradables[tradableIndex];
                }
            }

            yield break;
        }
    }

    /// <summary>Gets or sets the tradable definition.</summary>
    /// <value>The tradable definition.</value>
    public TradableCategoryDefinition Definition { get; private set; }

    public ReadOnlyCollection<TradableSubCategory> TradableSubCategories
    {
        get
        {
            if (this.readOnlyTradableSubCategories == null)
            {
                this.readOnlyTradableSubCategories = this.tradableSubCategories.AsReadOnly();
            }

            return this.readOnlyTradableSubCategories;
        }
    }

    /// <summary>
    /// Returns the first match in subcategory order, or null when no subcategory holds that UID.
    /// </summary>
    public Tradable GetTradableByUID(ulong uid)
    {
        Tradable result;
        for (int tradableSubCategoryIndex = 0; tradableSubCategoryIndex < this.TradableSubCategories.Count; ++tradableSubCategoryIndex)
        {
            result = this.TradableSubCategories[tradableSubCategoryIndex].GetTradableByUID(uid);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches subcategories by name and returns null when none matches.
    /// </summary>
    public TradableSubCategory GetTradableSubCategory(StaticString name)
    {
        for (int i = 0; i < this.TradableSubCategories.Count; ++i)
        {
            if (this.tradableSubCategories[i].Name == name)
            {
                return this.tradableSubCategories[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Yields the tradables of every subcategory whose definition's SectionName equals the given
    /// name; nothing is yielded when none match.
    /// </summary>
    public IEnumerable<Tradable> GetTradablesBySection(StaticString name)
    {
        for (int subcategoryIndex = 0; subcategoryIndex < this.TradableSubCategories.Count; ++subcategoryIndex)
        {
            if (this.TradableSubCategories[subcategoryIndex].Definition.SectionName == name)
            {
                for (int tradableIndex = 0; tradableIndex < this.TradableSubCategories[subcategoryIndex].Tradables.Count; ++tradableIndex)
                {
                    yield return this.TradableSubCategories[subcategoryIndex].Tradables[tradableIndex];
                }
            }
        }
    }

    /// <summary>
    /// Read-only counterpart of AddTradable: it answers whether an add would succeed, with a short
    /// detach step for the value check; the tradable must belong to this category and to a known
    /// subcategory, as asserted.
    /// </summary>
    public bool CanAddTradable(Tradable tradable)
    {
        Game.Assert(tradable.Category == this.Definition);

        TradableSubCategory tradableSubCategory = this.GetTradableSubCategory(tradable.SubCategory.Name);

        Game.AssertNotNull(tradableSubCategory);

        // Only the first stackable tradable decides; the answer is then whether it still has room
        // below its MaximumQuantity, and the free-slot check is not reached.
        for (int i = 0; i < tradableSubCategory.Tradables.Count; ++i)
        {
            if (tradableSubCategory.Tradables[i].CanStack(tradable))
            {
                return tradableSubCategory.Tradables[i].Quantity < tradableSubCategory.Tradables[i].MaximumQuantity;
            }
        }

        if (this.TradableCount < this.MaximumTradableCount)
        {
            return true;
        }

        // Attaching the tradable to its subcategory and refreshing lets its Value include the
        // subcategory's effects; it is detached and refreshed again right after reading the value.
        tradableSubCategory.AddChild(tradable);
        tradableSubCategory.Refresh(true);
        float newTradableValue = tradable.Value;
        tradableSubCategory.RemoveChild(tradable);
        tradableSubCategory.Refresh(true);

        // True if the new value beats any existing value, which is the same as beating the lowest
        // one, the rule AddTradable uses to replace.
        foreach (Tradable oldTradable in this.Tradables)
        {
            if (newTradableValue > oldTradable.Value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true when the tradable was stacked, placed in a free slot or swapped in for the
    /// cheapest one, and false when it was refused.
    /// </summary>
    public bool AddTradable(Tradable tradable)
    {
        Game.Assert(tradable.Category == this.Definition);

        TradableSubCategory tradableSubCategory = this.GetTradableSubCategory(tradable.SubCategory.Name);

        Game.AssertNotNull(tradableSubCategory);

        int newQuantity = tradable.Quantity;

        for (int i = 0; i < tradableSubCategory.Tradables.Count; ++i)
        {
            Tradable tradableItem = tradableSubCategory.Tradables[i];
            if (tradableItem.CanStack(tradable))
            {
                // A full stack refuses the add outright, even if the category still has free
                // slots.
                if (tradableItem.Quantity >= tradableItem.MaximumQuantity)
                {
                    return false;
                }

                // AddQuantity limits the total to MaximumQuantity, so surplus is dropped: 8 held
                // of 10, plus 5, leaves 10. The incoming tradable is then disposed, so callers
                // must not use it after a stacked add.
                tradableItem.AddQuantity(newQuantity);
                tradable.Dispose();
                return true;
            }
        }

        if (this.TradableCount < this.MaximumTradableCount)
        {
            tradableSubCategory.AddTradable(tradable);
            return true;
        }

        // Finds the lowest Value among all tradables in the category, keeping the first one on
        // ties.
        float costIndex = float.MaxValue;
        Tradable cheapestTradable = null;
        foreach (Tradable oldTradable in this.Tradables)
        {
            if (oldTradable.Value < costIndex)
            {
                costIndex = oldTradable.Value;
                cheapestTradable = oldTradable;
            }
        }

        tradableSubCategory.AddChild(tradable);
        tradableSubCategory.Refresh(true);
        float newTradableValue = tradable.Value;
        tradableSubCategory.RemoveChild(tradable);
        tradableSubCategory.Refresh(true);

        // Example: with the category full at values 10, 4 and 7, a newcomer worth 5 replaces the
        // 4; a newcomer worth 4 is refused, because the comparison is strict.
        if (cheapestTradable != null && costIndex < newTradableValue)
        {
            // Removing first and then adding keeps the count at the maximum.
            this.RemoveTradable(cheapestTradable);
            tradableSubCategory.AddTradable(tradable);
            return true;
        }

        return false;
    }

    public bool RemoveTradable(Tradable tradable)
    {
        Game.Assert(tradable.Category == this.Definition);

        TradableSubCategory tradableSubCategory = this.GetTradableSubCategory(tradable.SubCategory.Name);

        Game.AssertNotNull(tradableSubCategory);

        // The category's simulation object is refreshed only when the subcategory really removed
        // the tradable.
        if (tradableSubCategory.RemoveTradable(tradable, true))
        {
            this.Refresh(false);

            return true;
        }

        return false;
    }
	
    /// <summary>
    /// Returns null for an empty category; on equal values the first one met in subcategory order
    /// wins.
    /// </summary>
    public Tradable GetCheapestTradable()
    {
        float costIndex = float.MaxValue;
        Tradable cheapestTradable = null;
        foreach (Tradable tradable in this.Tradables)
        {
            if (tradable.Value < costIndex)
            {
                costIndex = tradable.Value;
                cheapestTradable = tradable;
            }
        }

        return cheapestTradable;
    }

    /// <summary>
    /// Only here are the subcategories attached as children of the category's simulation object,
    /// whether it came from the constructor or from a save, so values that depend on them are valid
    /// only after this call.
    /// </summary>
    public void Load(Game game)
    {
        for (int i = 0; i < this.tradableSubCategories.Count; ++i)
        {
            this.tradableSubCategories[i].Load(game);
            base.AddChild(this.tradableSubCategories[i]);
        }

        this.Refresh(false);
    }

    public void LoadGame(Game game)
    {
        for (int i = 0; i < this.tradableSubCategories.Count; ++i)
        {
            this.tradableSubCategories[i].LoadGame(game);
        }
    }

    /// <summary>
    /// Subcategories close their turn first; the category's own demand is recorded afterwards.
    /// </summary>
    public void EndTurn(int turn)
    {
        for (int i = 0; i < this.tradableSubCategories.Count; ++i)
        {
            this.tradableSubCategories[i].EndTurn(turn);
        }

        this.DemandLastTurn = this.Demand;
    }

    /// <summary>
    /// Subcategories are disposed and the list is dropped, so the instance cannot be used after
    /// disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            this.Definition = null;
            for (int i = 0; i < this.tradableSubCategories.Count; ++i)
            {
                this.tradableSubCategories[i].Dispose();
            }

            this.tradableSubCategories.Clear();
            this.tradableSubCategories = null;
        }
    }

    /// <summary>
    /// Adds the shared category class descriptor first and then any descriptors from the
    /// definition, then refreshes once.
    /// </summary>
    private void BuildSimulationObject()
    {
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(database);
        SimulationDescriptor descriptor = database.GetValue(ReadonlyClass);

        Game.AssertNotNull(descriptor);
        this.SimulationObject.AddDescriptor(descriptor);

        if (this.Definition.Descriptors != null)
        {
            for (int i = 0; i < this.Definition.Descriptors.Length; i++)
            {
                this.SimulationObject.AddDescriptor(this.Definition.Descriptors[i]);
            }
        }

        this.Refresh(false);
    }
}
