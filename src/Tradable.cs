using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Base class for a traded good backed by a simulation object; numeric state lives in simulation
/// properties, not fields.
/// </summary>
public abstract class Tradable : SimulationObjectWrapper, ISerializable
{
    #region Fields

    private static readonly StaticString ReadonlyClass = (StaticString)"ClassTradable";
    private List<TradableSnapshot> history = new List<TradableSnapshot>();
    private ReadOnlyCollection<TradableSnapshot> readOnlyHistory;
    #endregion

    #region Properties

    /// <summary>
    /// Gets the Unique ID of the tradable
    /// </summary>
    public ulong UID { get; internal set; }
    
    /// <summary>
    /// Gets quantity of the tradable
    /// </summary>
    public int Quantity
    {
        get
        {
            // Quantity is stored as a float property and floored, so 2.9 reads as 2.
            return (int)Math.Floor((double)GetPropertyValue(SimulationProperties.Tradable.Quantity));
        }

        set
        {
            // Applies the change as a delta on the current value so any fractional part of the
            // stored property is preserved rather than overwritten.
            int oldValue = this.Quantity;
            int delta = value - oldValue;
            this.SetPropertyBaseValue(SimulationProperties.Tradable.Quantity, this.GetPropertyValue(SimulationProperties.Tradable.Quantity) + delta);
            this.Refresh(false);
        }
    }

    /// <summary>
    /// Gets maximum quantity of the tradable
    /// </summary>
    public int MaximumQuantity
    {
        get
        {
            return (int)Math.Floor((double)GetPropertyValue(SimulationProperties.Tradable.MaximumQuantity));
        }
    }

    /// <summary>
    /// Gets the base value of the tradable
    /// </summary>
    public float BaseValue
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Tradable.BaseValue);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.Tradable.BaseValue, value);
        }
    }

    /// <summary>
    /// Gets the value of the tradable
    /// </summary>
    public float Value
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Tradable.Value);
        }
    }

    /// <summary>
    /// Gets or sets the value of the tradable from last turn
    /// </summary>
    public float ValueLastTurn
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Tradable.ValueLastTurn);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.Tradable.ValueLastTurn, value);
        }
    }

    /// <summary>
    /// Gets or sets the remaining lifetime of the tradable
    /// </summary>
    public float Lifetime
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Tradable.Lifetime);
        }

        set
        {
            this.SetPropertyBaseValue(SimulationProperties.Tradable.Lifetime, value);
        }
    }

    /// <summary>
    /// Gets the maximum lifetime of the tradable.
    /// </summary>
    public float MaximumLifetime
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Tradable.MaximumLifetime);
        }
    }

    /// <summary>
    /// Gets the demand for the current tradable.
    /// </summary>
    public float Demand
    {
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
    /// Gets the history.
    /// </summary>
    public ReadOnlyCollection<TradableSnapshot> History
    {
        get
        {
            if (this.readOnlyHistory == null)
            {
                this.readOnlyHistory = this.history.AsReadOnly();
            }

            return this.readOnlyHistory;
        }
    }
    #endregion

    #region Virtual
    public virtual float GetValue(TradableTransactionType transactionType, int quantity)
    {
        return this.Value * quantity;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Definition must be set before building the simulation object, and the object must exist
    /// before Quantity can be written.
    /// </summary>
    public Tradable(ulong uid, int quantity, TradableDefinition tradableDefinition)
        : base((StaticString)("Tradable#" + uid))
    {
        this.UID = uid;
        this.Definition = tradableDefinition;
        this.BuildSimulationObject();
        this.Quantity = quantity;
    }

    public Tradable(StaticString name)
        : base(name)
    {
    }

    public abstract void InitializeValue();

    public virtual bool Load(Game game)
    {
        return true;
    }

    public virtual void LoadGame(Game game)
    {
        // A non-positive base value from a save is regenerated once; if still not positive only an
        // error is logged and loading continues.
        if (this.BaseValue <= 0)
        {
            Game.LogWarning("{0} has an invalid BaseValue. Re-generating!", this.ToString());
            this.InitializeValue();
            if (this.BaseValue <= 0)
            {
                Game.LogError("{0} still invalid BaseValue. It must be > 0.", this.ToString());
            }
        }
    }

    public abstract bool TryAllocateTo(Empire empire, int quantity, GameEntityGUID generatedGUID, NodePosition contextPosition);

    public abstract string GetReferenceName();

    /// <summary>
    /// Determines whether this tradable can be stacked with the otherTradable.
    /// </summary>
    /// <param name="otherTradable">tradable to check for possible stacking</param>
    /// <returns>true if stackable; otherwise false</returns>
    public virtual bool CanStack(Tradable otherTradable)
    {
        return false;
    }

    /// <summary>
    /// Adds to the tradable the specified quantity.
    /// </summary>
    /// <param name="addedQuantity">added tradable quantity</param>
    public virtual void AddQuantity(int addedQuantity)
    {
        // Stacking caps at MaximumQuantity and the excess is discarded, for example 8 + 5 with a
        // maximum of 10 leaves 10.
        this.Quantity = Math.Min(this.Quantity + addedQuantity, this.MaximumQuantity);
        this.Refresh(false);
    }

    /// <summary>
    /// Stores this turn's value and demand as last-turn figures, then records a snapshot, so each
    /// call appends one history entry.
    /// </summary>
    public virtual void EndTurn(int turn)
    {
        this.ValueLastTurn = this.Value;
        this.DemandLastTurn = this.Demand;
        this.history.Add(new TradableSnapshot(this, turn));
    }

    /// <summary>
    /// Returns a string that represents the current tradable.
    /// </summary>
    /// <returns>
    /// A string that represents the current tradable.
    /// </returns>
    public override string ToString()
    {
        return (string)this.Definition.Name + " #" + this.UID;
    }

    /// <summary>
    /// Should serialize all non serializable attributes.
    /// </summary>
    /// <param name="serializer">serializer</param>
    /// <param name="versionProvider">version provider</param>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.UID = serializer.SerializeAttribute<ulong>("UID", this.UID);
    }

    /// <summary>Serializes the elements.</summary>
    /// <param name="serializer">The elements serializer.</param>
    /// <param name="versionProvider">The version provider.</param>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The definition is saved as a database reference, so renaming a definition breaks loading
        // of older saves.
        this.Definition = (TradableDefinition)serializer.SerializeElement<DatabaseElementSerializer<TradableDefinition>>("TradableDefinitionReference", new DatabaseElementSerializer<TradableDefinition>(this.Definition, Databases.GetDatabase<TradableDefinition>(false)));
        this.history = serializer.SerializeElement<TradableSnapshot>("History", this.history);
    }
    #endregion

    #region Database
    public TradableDefinition Definition { get; set; }
    #endregion

    public TradableCategoryDefinition Category
    {
        get
        {
            return this.Definition.Category;
        }
    }

    public TradableSubCategoryDefinition SubCategory
    {
        get
        {
            return this.Definition.SubCategory;
        }
    }

    public virtual bool DisposeWhenBought
    {
        get
        {
            return true;
        }
    }

    protected Tradable()
    {
    }
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            this.Definition = null;
            if (this.history != null)
            {
                this.history.Clear();
                this.history = null;
            }
        }
    }
    

    /// <summary>
    /// Builds the SimulationObject.
    /// </summary>
    protected void BuildSimulationObject()
    {
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(database);
        // The shared tradable class descriptor is added first, then the definition's own
        // descriptors on top of it.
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
