/*
 * Packs a colonization request: a planet, a target system state, optional populations to move, a
 * context, seven entity GUIDs and three flags, written in a fixed order that Unpack mirrors field
 * by field. Derived orders call base.Pack and base.Unpack first and then append their own fields,
 * so any change to this order shifts their data too.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Colonizes a planet, founding or joining a colonized star system in the given state; the
/// preprocessor fixes the GUIDs of what is created unless DoNotGenerateGUIDs is set.
/// </summary>
public class OrderColonize : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderColonize";

	public OrderColonize()
	{
	}

	/// <summary>
	/// systemState defaults to Colony and populationToTransfer to null; the remaining GUIDs, the
	/// context and the flags are left at their defaults.
	/// </summary>
	public OrderColonize(int empireIndex, GameEntityGUID planetGUID, StarSystemState systemState = StarSystemState.Colony, TransitingPopulation[] populationToTransfer = null)
		: base(empireIndex)
	{
		this.PlanetGUID = planetGUID;
		this.SystemState = systemState;
		this.PopulationToTransfer = populationToTransfer;
	}

	public override StaticString Path
	{
		get
		{
			return OrderColonize.AuthenticationPath;
		}
	}

	public GameEntityGUID PlanetGUID { get; set; }

	public StarSystemState SystemState { get; set; }

	public TransitingPopulation[] PopulationToTransfer { get; set; }

	public ColonizationContext Context { get; set; }

	public GameEntityGUID FleetGUID { get; set; }

	public GameEntityGUID ColonyShipGUID { get; set; }

	public GameEntityGUID ColonizedStarSystemGUID { get; set; }

	public GameEntityGUID ColonizedPlanetGUID { get; set; }

	public GameEntityGUID HangarGUID { get; set; }

	public GameEntityGUID PropagandaGUID { get; set; }

	public GameEntityGUID GrowthProviderGUID { get; set; }

	public bool DoNotGenerateGUIDs { get; set; }

	public bool SetFullOwnership { get; set; }

	public bool UsePopulationOnBoard { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.PlanetGUID);
		writer.Write((int)this.SystemState);
		// A null array is written as length 0, so after Unpack the receiver holds an empty array
		// and never null.
		writer.Write(this.PopulationToTransfer != null ? this.PopulationToTransfer.Length : 0);
		for (int index = 0; this.PopulationToTransfer != null && index < this.PopulationToTransfer.Length; index++)
		{
			// Each slot is prefixed by a presence boolean so that null entries survive. For
			// example, an array of three with a null middle writes 3, then true plus the first
			// population, then false, then true plus the third.
			writer.Write(this.PopulationToTransfer[index] != null);
			if (this.PopulationToTransfer[index] != null)
			{
				this.PopulationToTransfer[index].Pack(writer);
			}
		}
		writer.Write((int)this.Context);
		writer.Write((ulong)this.FleetGUID);
		writer.Write((ulong)this.ColonyShipGUID);
		writer.Write((ulong)this.ColonizedStarSystemGUID);
		writer.Write((ulong)this.ColonizedPlanetGUID);
		writer.Write((ulong)this.HangarGUID);
		writer.Write((ulong)this.PropagandaGUID);
		writer.Write((ulong)this.GrowthProviderGUID);
		writer.Write(this.DoNotGenerateGUIDs);
		writer.Write(this.SetFullOwnership);
		writer.Write(this.UsePopulationOnBoard);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PlanetGUID = reader.ReadUInt64();
		this.SystemState = (StarSystemState)reader.ReadInt32();
		// A negative count would make this array allocation throw an OverflowException, so only a
		// length written by Pack should reach here.
		this.PopulationToTransfer = new TransitingPopulation[reader.ReadInt32()];
		for (int index = 0; index < this.PopulationToTransfer.Length; index++)
		{
			if (reader.ReadBoolean())
			{
				// Slots whose flag reads false stay null, matching the sender's null entries.
				this.PopulationToTransfer[index] = new TransitingPopulation();
				this.PopulationToTransfer[index].Unpack(reader);
			}
		}
		this.Context = (ColonizationContext)reader.ReadInt32();
		this.FleetGUID = reader.ReadUInt64();
		this.ColonyShipGUID = reader.ReadUInt64();
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
		this.ColonizedPlanetGUID = reader.ReadUInt64();
		this.HangarGUID = reader.ReadUInt64();
		this.PropagandaGUID = reader.ReadUInt64();
		this.GrowthProviderGUID = reader.ReadUInt64();
		this.DoNotGenerateGUIDs = reader.ReadBoolean();
		this.SetFullOwnership = reader.ReadBoolean();
		this.UsePopulationOnBoard = reader.ReadBoolean();
	}
}
