/*
 * Builds a request to create a fleet at a node, holding one descriptor per requested ship design.
 * The constructors fill in design GUIDs through ShipDescriptor.FromShipDesigns and leave every
 * ship GUID at its default. Pack writes the position, the fleet GUID, a count, and then one
 * design/ship GUID pair per descriptor. Unpack reads them back in that same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a fleet at a node with one new ship of each design; the preprocessor fixes the GUIDs.
/// </summary>
public class OrderCreateFleet : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateFleet";

	/// <summary>
	/// Leaves every field at its default, so Unpack can fill it from a stream.
	/// </summary>
	public OrderCreateFleet()
	{
	}

	public OrderCreateFleet(int empireIndex, NodePosition position, GameEntityGUID fleetGUID, ShipDesign[] shipDesigns)
		: base(empireIndex)
	{
		this.Position = position;
		this.FleetGUID = fleetGUID;
		this.ShipDescriptors = OrderCreateFleet.ShipDescriptor.FromShipDesigns(shipDesigns);
	}

	/// <summary>
	/// Same as the other constructor, except that no fleet GUID is given and FleetGUID keeps its
	/// default.
	/// </summary>
	public OrderCreateFleet(int empireIndex, NodePosition position, ShipDesign[] shipDesigns)
		: base(empireIndex)
	{
		this.Position = position;
		this.ShipDescriptors = OrderCreateFleet.ShipDescriptor.FromShipDesigns(shipDesigns);
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateFleet.AuthenticationPath;
		}
	}

	public NodePosition Position { get; set; }

	public GameEntityGUID FleetGUID { get; set; }

	public OrderCreateFleet.ShipDescriptor[] ShipDescriptors { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		NodePosition.Serialize(writer, this.Position);
		writer.Write((ulong)this.FleetGUID);
		// A null array is written as a count of 0, so it comes back from Unpack as an empty array
		// rather than null. For example, three designs write 3 followed by 3 × 16 = 48 bytes of
		// GUID pairs.
		writer.Write(this.ShipDescriptors != null ? this.ShipDescriptors.Length : 0);
		for (int index = 0; this.ShipDescriptors != null && index < this.ShipDescriptors.Length; index++)
		{
			writer.Write((ulong)this.ShipDescriptors[index].ShipDesignGUID);
			writer.Write((ulong)this.ShipDescriptors[index].ShipGUID);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Position = NodePosition.Deserialize(reader);
		this.FleetGUID = reader.ReadUInt64();
		// The count read sizes the array, so a count of zero gives an empty array. Each descriptor
		// is created before its two GUIDs are set.
		this.ShipDescriptors = new OrderCreateFleet.ShipDescriptor[reader.ReadInt32()];
		for (int index = 0; index < this.ShipDescriptors.Length; index++)
		{
			this.ShipDescriptors[index] = new OrderCreateFleet.ShipDescriptor();
			this.ShipDescriptors[index].ShipDesignGUID = reader.ReadUInt64();
			this.ShipDescriptors[index].ShipGUID = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// One ship to create: its design, and the GUID the preprocessor gives it.
	/// </summary>
	public class ShipDescriptor
	{
		public GameEntityGUID ShipDesignGUID { get; set; }

		public GameEntityGUID ShipGUID { get; set; }

		/// <summary>
		/// Makes one descriptor per design, in the same order, copying only the design GUID while
		/// ShipGUID keeps its default. A null array yields an empty result.
		/// </summary>
		public static OrderCreateFleet.ShipDescriptor[] FromShipDesigns(ShipDesign[] shipDesigns)
		{
			OrderCreateFleet.ShipDescriptor[] shipDescriptors = new OrderCreateFleet.ShipDescriptor[(shipDesigns != null) ? shipDesigns.Length : 0];
			for (int index = 0; index < shipDescriptors.Length; index++)
			{
				shipDescriptors[index] = new OrderCreateFleet.ShipDescriptor();
				shipDescriptors[index].ShipDesignGUID = shipDesigns[index].GUID;
			}

			return shipDescriptors;
		}
	}
}
