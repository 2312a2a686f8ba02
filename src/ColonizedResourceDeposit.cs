/*
 * Wraps one resource deposit of a colonized planet as a simulation object, copying the deposit's
 * index and definition when it is created. The public constructor adds the class descriptor if the
 * database has one, then refreshes. The protected constructor leaves every member unset. The
 * serialization methods here cover the index and definition but not the planet, which Load sets.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The colonized side of a planet's resource deposit: a child of the colonized planet's
/// simulation object, matched to the planet's deposit by index.
/// </summary>
public class ColonizedResourceDeposit : SimulationObjectWrapper
{
	public static readonly StaticString ClassColonizedResourceDeposit = new StaticString("ClassColonizedResourceDeposit");

	/// <summary>
	/// The object's name comes from the deposit index: index 2 gives "ColonizedResourceDeposit#2".
	/// </summary>
	public ColonizedResourceDeposit(ColonizedPlanet colonizedPlanet, ResourceDeposit referenceResourceDeposit)
		: base(new StaticString("ColonizedResourceDeposit#" + referenceResourceDeposit.Index))
	{
		if (colonizedPlanet == null)
		{
			throw new ArgumentNullException("colonizedPlanet");
		}

		this.ColonizedPlanet = colonizedPlanet;
		this.Index = referenceResourceDeposit.Index;
		this.Definition = referenceResourceDeposit.Definition;
		SimulationDescriptor classDescriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		// If the database or the class descriptor is missing, the descriptor is skipped without an
		// error, and the deposit is still built and refreshed.
		if (database != null && database.TryGetValue(ColonizedResourceDeposit.ClassColonizedResourceDeposit, out classDescriptor))
		{
			this.AddDescriptor(classDescriptor, false);
		}

		this.Refresh(false);
	}

	protected ColonizedResourceDeposit()
	{
	}

	public int Index { get; set; }

	public ColonizedPlanet ColonizedPlanet { get; private set; }

	public ResourceDepositDefinition Definition { get; private set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The returned value is assigned back to Index, so the same call writes the index and also
		// restores it when reading.
		this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		DatabaseElementSerializer<ResourceDepositDefinition> serializationHelper = new DatabaseElementSerializer<ResourceDepositDefinition>(this.Definition, Databases.GetDatabase<ResourceDepositDefinition>(false));
		this.Definition = (ResourceDepositDefinition)serializer.SerializeElement<DatabaseElementSerializer<ResourceDepositDefinition>>("Definition", serializationHelper);
	}

	public void Load(ColonizedPlanet colonizedPlanet)
	{
		this.ColonizedPlanet = colonizedPlanet;
	}

	/// <summary>
	/// Only the simulation object is renamed; Index is left unchanged.
	/// </summary>
	public void Rename(StaticString name)
	{
		this.SimulationObject.Rename(name);
	}
}
