/*
 * Requests that an automated ship carry population or growth from an origin to a destination
 * system, and says how the trip is paid for. The origin is given either as a system GUID or as a
 * node position. The three public constructors each fill one kind of payload, and all chain to a
 * private one that sets the empire, cost type and the two system GUIDs. Ship, fleet, design GUID
 * and design model have public setters and are packed even when never assigned. Unpack reads every
 * field in the exact order Pack writes it.
 */
using System.IO;
using Cyrotor;

public class OrderSendAutomatedShip : Order
{
	/// <summary>
	/// Packed as its Int32 value, so reordering or inserting members changes what already packed
	/// values mean.
	/// </summary>
	public enum AutomatedShipCostType
	{
		SystemPopulation,
		SystemGrowth,
		SystemMigrationGrowthAndPopulation,
		SystemOutpostMigrationGrowth,
		SpaceportPopulation,
		Free
	}

	public static StaticString AuthenticationPath = "DeparmentOfLabour/OrderSendAutomatedShip";

	[Order.Flow(Order.Control.Check)]
	public AutomatedShipCostType CostType { get; private set; }

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID OriginSystemGUID { get; private set; }

	[Order.Flow(Order.Control.Check)]
	public NodePosition OriginNodePosition { get; private set; }

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID DestinationSystemGUID { get; private set; }

	[Order.Flow(Order.Control.Check)]
	public float GrowthStock { get; private set; }

	[Order.Flow(Order.Control.Check)]
	public TransitingPopulation[] TransitingPopulation { get; private set; }

	[Order.Flow(Order.Control.SetByServer)]
	public GameEntityGUID ShipGUID { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public GameEntityGUID FleetGUID { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public GameEntityGUID ShipDesignGUID { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public uint ShipDesignModel { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderSendAutomatedShip(int empireIndex, GameEntityGUID originSystemGUID, GameEntityGUID destinationSystemGUID, TransitingPopulation[] transitingPopulation, AutomatedShipCostType paymentType)
		: this(empireIndex, originSystemGUID, destinationSystemGUID, paymentType)
	{
		// GrowthStock is left at 0 for this form.
		TransitingPopulation = transitingPopulation;
	}

	public OrderSendAutomatedShip(int empireIndex, GameEntityGUID originSystemGUID, GameEntityGUID destinationSystemGUID, float growthStock, AutomatedShipCostType paymentType)
		: this(empireIndex, originSystemGUID, destinationSystemGUID, paymentType)
	{
		GrowthStock = growthStock;
		// An empty array, not null, because Pack reads TransitingPopulation.Length.
		TransitingPopulation = new TransitingPopulation[0];
	}

	/// <summary>
	/// The origin is a node position instead of a system, so the origin GUID is
	/// GameEntityGUID.Zero, the cost type is Free, and exactly one population entry is carried.
	/// </summary>
	public OrderSendAutomatedShip(int empireIndex, NodePosition originNodePosition, GameEntityGUID destinationSystemGUID, TransitingPopulation transitingPopulation)
		: this(empireIndex, GameEntityGUID.Zero, destinationSystemGUID, AutomatedShipCostType.Free)
	{
		OriginNodePosition = originNodePosition;
		TransitingPopulation = new TransitingPopulation[1] { transitingPopulation };
	}

	/// <summary>
	/// Shared by the public constructors; it leaves OriginNodePosition, GrowthStock and
	/// TransitingPopulation for them to set.
	/// </summary>
	private OrderSendAutomatedShip(int empireIndex, GameEntityGUID originSystemGUID, GameEntityGUID destinationSystemGUID, AutomatedShipCostType paymentType)
		: base(empireIndex)
	{
		CostType = paymentType;
		OriginSystemGUID = originSystemGUID;
		DestinationSystemGUID = destinationSystemGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)CostType);
		writer.Write(OriginSystemGUID);
		writer.Write(DestinationSystemGUID);
		// The node position is serialized in every order, including ones built from a system GUID
		// where it was never set.
		NodePosition.Serialize(writer, OriginNodePosition);
		writer.Write(GrowthStock);
		writer.Write(TransitingPopulation.Length);
		for (int i = 0; i < TransitingPopulation.Length; i++)
		{
			// Each entry packs itself, and the count written just above tells Unpack how many
			// entries to rebuild.
			TransitingPopulation[i].Pack(writer);
		}
		writer.Write(ShipGUID);
		writer.Write(FleetGUID);
		writer.Write(ShipDesignGUID);
		writer.Write(ShipDesignModel);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		CostType = (AutomatedShipCostType)reader.ReadInt32();
		OriginSystemGUID = reader.ReadUInt64();
		DestinationSystemGUID = reader.ReadUInt64();
		OriginNodePosition = NodePosition.Deserialize(reader);
		GrowthStock = reader.ReadSingle();
		// Element size 1 only caps the count at the number of bytes left: with 5 bytes left, a
		// count of 6 throws. It does not check that each entry's actual packed size fits.
		int populationCount = ReadCount(reader, 1);
		TransitingPopulation = new TransitingPopulation[populationCount];
		for (int i = 0; i < populationCount; i++)
		{
			// Each entry is created empty and then fills itself from the reader, consuming its own
			// bytes before the next entry starts.
			TransitingPopulation[i] = new TransitingPopulation();
			TransitingPopulation[i].Unpack(reader);
		}
		ShipGUID = reader.ReadUInt64();
		FleetGUID = reader.ReadUInt64();
		ShipDesignGUID = reader.ReadUInt64();
		ShipDesignModel = reader.ReadUInt32();
	}

	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
		{
			throw new EndOfStreamException();
		}
		return count;
	}
}
