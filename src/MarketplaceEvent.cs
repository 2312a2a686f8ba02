/*
 * Live marketplace event that refers to its MarketplaceEventDefinition by name. Load resolves that
 * name in the definition database, and ApplyEffects and RemoveEffects then add or remove the
 * definition's descriptors on the marketplace simulation object and refresh it. Only Name and
 * RemainingTurns are serialized, so after loading a save Load must run again before effects can be
 * applied or removed.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class MarketplaceEvent : ISerializable
{
    #region Identity
    public MarketplaceEvent(StaticString name, int turns, StaticString target)
    {
        Name = name;
        RemainingTurns = turns;
        Target = target;
    }
    #endregion

    #region Properties
    public MarketplaceEventDefinition Definition { get; private set; }

    public StaticString Name { get; private set; }

    public StaticString Target { get; private set; }

    public int RemainingTurns { get; set; }
    #endregion

    #region Methods
    /// <summary>
    /// Returns false and logs a warning when no definition has this name, leaving Definition unset.
    /// </summary>
    public bool Load()
    {
        var database = Databases.GetDatabase<MarketplaceEventDefinition>(false);
        Game.AssertNotNull(database);
        MarketplaceEventDefinition value;
        if (!database.TryGetValue(Name, out value))
        {
            Data.LogWarning("Could not retrieve MarketplaceEventDefinition '{0}'", new object[] { Name });
            return false;
        }
        Definition = value;
        return true;
    }

    /// <summary>
    /// Drops only the definition reference; descriptors already applied stay on the marketplace
    /// until RemoveEffects is called.
    /// </summary>
    public void Release()
    {
        Definition = null;
    }

    /// <summary>
    /// Requires a prior successful Load, since Definition is read directly; each descriptor must be
    /// non-serializable, as the assertion checks.
    /// </summary>
    public void ApplyEffects(SimulationObject marketplace)
    {
        for (int i = 0; i < Definition.Descriptors.Length; i++)
        {
            Game.Assert(!Definition.Descriptors[i].IsSerializable, "MarketplaceEvent descriptor '{0}' should not be serializable.", new object[] { Definition.Descriptors[i].Name });
            marketplace.AddDescriptor(Definition.Descriptors[i]);
        }
        marketplace.Refresh();
    }

    /// <summary>
    /// Takes off the same descriptor set that ApplyEffects added, then refreshes so the
    /// marketplace's values are recomputed.
    /// </summary>
    public void RemoveEffects(SimulationObject marketplace)
    {
        for (int i = 0; i < Definition.Descriptors.Length; i++)
        {
            marketplace.RemoveDescriptor(Definition.Descriptors[i]);
        }
        marketplace.Refresh();
    }
    #endregion

    #region Constructors
    protected MarketplaceEvent()
    {
    }
    #endregion

    #region ISerializable Members

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        Name = serializer.SerializeAttribute<StaticString>("Name", Name);
        RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", RemainingTurns);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
    #endregion
}
