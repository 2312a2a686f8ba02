/*
 * Wraps a resource deposit on a planet as a simulation object built from a
 * ResourceDepositDefinition. The constructor names the object from its index, attaches the
 * ClassResourceDeposit descriptor, then refreshes. Serialization saves the index and a definition
 * reference; the planet is restored separately through Load.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class ResourceDeposit : SimulationObjectWrapper, Cyrotor.Serialization.ISerializable
{
    public static readonly StaticString Strategic = new StaticString("Strategic");

    /// <summary>
    /// A null planet or definition throws ArgumentNullException, and a missing ClassResourceDeposit
    /// descriptor also throws, so no deposit is built without it. Refresh runs only after the
    /// descriptor is attached.
    /// </summary>
    public ResourceDeposit(Planet planet, ResourceDepositDefinition depositDefinition, int index) : base(new StaticString("ResourceDeposit#" + index))
    {
        if (planet == null)
        {
            throw new ArgumentNullException("planet");
        }

        if (depositDefinition == null)
        {
            throw new ArgumentNullException("depositDefinition");
        }

        this.Planet = planet;
        this.Index = index;
        this.Definition = depositDefinition;

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(simulationDescriptorDatabase);
        if (!simulationDescriptorDatabase.TryGetValue("ClassResourceDeposit", out SimulationDescriptor bonusDescriptor))
        {
            throw new Cyrotor.Diagnostics.Exception("Can't retrieve the descriptor ClassResourceDeposit from simulation descriptor database.");
        }
        this.SimulationObject.AddDescriptor(bonusDescriptor);

        this.Refresh();
    }

    protected ResourceDeposit()
    { }


    #region ISerializable 

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.Index = serializer.SerializeAttribute("Index", this.Index);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // The definition is saved as a database reference and resolved through the
        // ResourceDepositDefinition database on load.
        IDatabase<ResourceDepositDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<ResourceDepositDefinition>();
        Cyrotor.Serialization.DatabaseElementSerializer<ResourceDepositDefinition> serializationHelper = new Cyrotor.Serialization.DatabaseElementSerializer<ResourceDepositDefinition>(this.Definition, database);
        this.Definition = serializer.SerializeElement<Cyrotor.Serialization.DatabaseElementSerializer<ResourceDepositDefinition>>("Definition", serializationHelper);
    }

    #endregion

    public int Index { get; set; }
    /// <summary>
    /// False when no definition is set.
    /// </summary>
    public bool Indestructible { get { return this.Definition is null ? false : this.Definition.Indestructible; } }
    public Planet Planet { get; private set; }
    public ResourceDepositDefinition Definition { get; private set; }

    public float DepositValue
    {
        get
        {
            // Read from the DepositValue simulation property rather than stored on this object.
            return this.GetPropertyValue("DepositValue");
        }
    }

    public void Load(Planet planet)
    {
        this.Planet = planet;
    }

    public void Rename(StaticString name)
    {
        this.SimulationObject.Rename(name);
    }

    /// <summary>
    /// Clears only the planet link; the definition is kept.
    /// </summary>
    public void Release()
    {
        this.Planet = null;
    }
}
