/*
 * Models a star system colonized by pirates. It is tied by index to a target empire and keeps a
 * count of the pirate fleets that PirateFleetData links to it. The full constructor builds the
 * simulation object from the ClassPirateLair descriptor and sets the system to the Colony state.
 * The offense and defense program names are saved as attributes and set to empty when they are
 * missing.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class PirateLair : ColonizedStarSystem
{
	private static readonly StaticString SimulationClass = "ClassPirateLair";

	public int TargetEmpireIndex { get; private set; }

	public int PirateFleetCount { get; set; }

	public int MaximumPirateFleetCount
	{
		get
		{
			// A destroyed lair allows no fleets. Otherwise the simulation property is truncated
			// toward zero, so a value of 2.9 gives 2.
			if (Destroyed)
			{
				return 0;
			}
			return (int)GetPropertyValue(SimulationProperties.PirateLair.MaximumPirateFleetCount);
		}
	}

	public StaticString OffenseProgram { get; set; }

	public StaticString DefenseProgram { get; set; }

	public PirateLair(GameEntityGUID guid, Empire empire, StarSystemNode node, int targetEmpireIndex)
		: base(guid, empire, node, true, false)
	{
		TargetEmpireIndex = targetEmpireIndex;
		BuildSimulationObject();
		SetState(StarSystemState.Colony);
	}

	public PirateLair()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		TargetEmpireIndex = serializer.SerializeAttribute<int>("TargetEmpireIndex", TargetEmpireIndex);
		OffenseProgram = serializer.SerializeAttribute<StaticString>("OffenseProgram", OffenseProgram);
		DefenseProgram = serializer.SerializeAttribute<StaticString>("DefenseProgram", DefenseProgram);
		// A program that loads as null becomes StaticString.Empty, so later reads get an empty
		// name, not null.
		if (OffenseProgram == null)
		{
			OffenseProgram = StaticString.Empty;
		}
		if (DefenseProgram == null)
		{
			DefenseProgram = StaticString.Empty;
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	private void BuildSimulationObject()
	{
		base.SimulationObject.Rename("PirateLair#" + GUID);
		// If the descriptor is missing, the error is logged and the object is still renamed and
		// refreshed without that descriptor.
		if (Databases.GetDatabase<SimulationDescriptor>(throwOnError: false).TryGetValue(SimulationClass, out var value))
		{
			base.SimulationObject.AddDescriptor(value);
		}
		else
		{
			Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[1] { SimulationClass });
		}
		Refresh(true);
	}
}
