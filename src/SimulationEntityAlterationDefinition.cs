/*
 * Resolves a simulation descriptor named in XML and adds it to, or removes it from, a game
 * entity's simulation object when the alteration is applied or removed. Both ApplyAlteration and
 * RemoveAlteration read the descriptor through the SimulationDescriptor property. That property
 * looks the descriptor up in the descriptor database on first use and keeps it once found.
 * Entities come in two shapes: a SimulationObjectWrapper takes the descriptor directly, while
 * another ISimulationObjectProvider has it applied to the simulation object it exposes.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class SimulationEntityAlterationDefinition : EntityAlterationDefinition
{
	/// <summary>
	/// Holds the descriptor after a successful lookup. It stays null until a lookup succeeds, so a
	/// failed lookup is tried again, and logged again, on the next access.
	/// </summary>
	private SimulationDescriptor descriptor;

	[XmlIgnore]
	public SimulationDescriptor SimulationDescriptor
	{
		get
		{
			if (this.descriptor != null)
			{
				return this.descriptor;
			}
			// The database is fetched on every read until a descriptor is found. A missing
			// database logs an error and yields null without touching the field.
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			if (database == null)
			{
				Game.LogError("The simulation descriptor database is not loaded.", new object[0]);
				return null;
			}
			// On success TryGetValue writes straight into the field, so later reads return at the
			// first check without touching the database.
			if (!database.TryGetValue(this.SimulationDescriptorReference, out this.descriptor))
			{
				Diagnostics.LogError(Diagnostics.Flags.Database, "Can't retrieve the simulation descriptor {0} from database.", new object[]
					{
						this.SimulationDescriptorReference
					});
				return null;
			}
			return this.descriptor;
		}
	}

	[XmlIgnore]
	public StaticString SimulationDescriptorReference { get; protected set; }

	/// <summary>
	/// XML form of the reference. Assigning the string during deserialization fills
	/// SimulationDescriptorReference through the implicit StaticString conversion.
	/// </summary>
	[XmlAttribute("DescriptorReference")]
	public string XmlSerializableSimulationDescriptorReference
	{
		get
		{
			return this.SimulationDescriptorReference;
		}
		protected set
		{
			this.SimulationDescriptorReference = value;
		}
	}

	public override void ApplyAlteration(IGameEntity gameEntity, bool refresh)
	{
		if (this.SimulationDescriptor == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Database, "Can't apply the simulation entity alteration because there is no descriptor set.", new object[0]);
			return;
		}
		// Serializable descriptors are refused here with a warning, so only non-serializable
		// descriptors are added by this path.
		if (this.SimulationDescriptor.IsSerializable)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Database, "{0} should not be applied as an Alteration as it is Serializable.", new object[]
				{
					this.SimulationDescriptor.Name
				});
			return;
		}
		SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
		if (simulationObjectWrapper != null)
		{
			simulationObjectWrapper.AddDescriptor(this.SimulationDescriptor, false);
			// When refresh is false the descriptor is added but the object is not refreshed,
			// leaving the refresh to the caller.
			if (refresh)
			{
				simulationObjectWrapper.Refresh(false);
				return;
			}
		}
		else
		{
			// Entities that are neither a wrapper nor a provider with a live simulation object get
			// only a warning.
			ISimulationObjectProvider simulationObjectProvider = gameEntity as ISimulationObjectProvider;
			if (simulationObjectProvider != null && simulationObjectProvider.SimulationObject != null)
			{
				simulationObjectProvider.SimulationObject.AddDescriptor(this.SimulationDescriptor);
				if (refresh)
				{
					simulationObjectProvider.SimulationObject.Refresh();
				}
			}
			else
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Database, "Can't apply the simulation entity alteration because the game entity does not have any simulation object. Check your filters.", new object[0]);
			}
		}
	}

	/// <summary>
	/// Follows ApplyAlteration, except that a null entity throws and a wrapper without a simulation
	/// object is skipped silently instead of logged.
	/// </summary>
	public override void RemoveAlteration(IGameEntity gameEntity, bool refresh)
	{
		if (gameEntity == null)
		{
			throw new global::System.ArgumentNullException("gameEntity");
		}
		if (this.SimulationDescriptor == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Database, "Can't remove the simulation entity alteration because there is no descriptor set.", new object[0]);
			return;
		}
		SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
		if (simulationObjectWrapper != null)
		{
			if (simulationObjectWrapper.SimulationObject == null)
			{
				return;
			}
			simulationObjectWrapper.RemoveDescriptor(this.SimulationDescriptor);
			if (refresh)
			{
				simulationObjectWrapper.Refresh(false);
			}
		}
		else
		{
			ISimulationObjectProvider simulationObjectProvider = gameEntity as ISimulationObjectProvider;
			if (simulationObjectProvider != null && simulationObjectProvider.SimulationObject != null)
			{
				simulationObjectProvider.SimulationObject.RemoveDescriptor(this.SimulationDescriptor);
				if (refresh)
				{
					simulationObjectProvider.SimulationObject.Refresh();
					return;
				}
			}
			else
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Database, "Can't remove the simulation entity alteration because the game entity does not have any simulation object. Check your filters.", new object[0]);
			}
		}
	}
}
