/*
 * Requests handing a fleet's cargo to a star system, with one DeliveryInfo per ship giving its
 * growth stock and transiting populations. Pack writes the fleet and system GUIDs, then a count
 * and each DeliveryInfo, which in turn writes its own count and TransitingPopulation entries.
 * Unpack rebuilds this two-level nesting in the same order. The constructors set only the two
 * GUIDs.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Hands the population and growth a fleet carries over to a star system; the preprocessor lists
/// what each ship delivers.
/// </summary>
public class OrderDeliverPopulation : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDeliverPopulation";

	public OrderDeliverPopulation()
	{
	}

	public OrderDeliverPopulation(int empireIndex, GameEntityGUID fleetGUID, GameEntityGUID systemGUID)
		: base(empireIndex)
	{
		this.FleetGUID = fleetGUID;
		this.SystemGUID = systemGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDeliverPopulation.AuthenticationPath;
		}
	}

	public GameEntityGUID FleetGUID { get; set; }

	public GameEntityGUID SystemGUID { get; set; }

	public OrderDeliverPopulation.DeliveryInfo[] DeliveryInfos { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.FleetGUID);
		writer.Write((ulong)this.SystemGUID);
		// A null list writes a count of 0 and reads back as an empty array, and each DeliveryInfo
		// writes its own data.
		writer.Write(this.DeliveryInfos != null ? this.DeliveryInfos.Length : 0);
		for (int index = 0; this.DeliveryInfos != null && index < this.DeliveryInfos.Length; index++)
		{
			this.DeliveryInfos[index].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGUID = reader.ReadUInt64();
		this.SystemGUID = reader.ReadUInt64();
		// Each entry is created and then filled from the stream, which keeps the entries in their
		// original order.
		this.DeliveryInfos = new OrderDeliverPopulation.DeliveryInfo[reader.ReadInt32()];
		for (int index = 0; index < this.DeliveryInfos.Length; index++)
		{
			this.DeliveryInfos[index] = new OrderDeliverPopulation.DeliveryInfo();
			this.DeliveryInfos[index].Unpack(reader);
		}
	}

	/// <summary>
	/// What one ship of the fleet hands over.
	/// </summary>
	public class DeliveryInfo
	{
		public GameEntityGUID ShipGUID { get; set; }

		public float GrowthStock { get; set; }

		public TransitingPopulation[] Populations { get; set; }

		public void Pack(BinaryWriter writer)
		{
			writer.Write((ulong)this.ShipGUID);
			writer.Write(this.GrowthStock);
			// Null populations write a count of 0. For example, a ship carrying two populations
			// writes its GUID, its growth stock and 2, then both populations as
			// TransitingPopulation.Pack lays them out.
			writer.Write(this.Populations != null ? this.Populations.Length : 0);
			for (int index = 0; this.Populations != null && index < this.Populations.Length; index++)
			{
				this.Populations[index].Pack(writer);
			}
		}

		public void Unpack(BinaryReader reader)
		{
			this.ShipGUID = reader.ReadUInt64();
			this.GrowthStock = reader.ReadSingle();
			// Always yields a non-null array, which is empty when the count is 0.
			this.Populations = new TransitingPopulation[reader.ReadInt32()];
			for (int index = 0; index < this.Populations.Length; index++)
			{
				this.Populations[index] = new TransitingPopulation();
				this.Populations[index].Unpack(reader);
			}
		}
	}
}
