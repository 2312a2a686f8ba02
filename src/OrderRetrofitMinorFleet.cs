/*
 * Carries a fleet GUID, one ship design name per ship and a state name. Pack writes the GUID, the
 * design count, each design name and then the state, and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Refits a minor faction's fleet to the named designs, one per ship, and records the empire state it
/// was made in.
/// </summary>
public class OrderRetrofitMinorFleet : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderRetrofitMinorFleet";

	public OrderRetrofitMinorFleet()
	{
	}

	public OrderRetrofitMinorFleet(int empireIndex, GameEntityGUID fleetGUID, StaticString[] shipDesigns, StaticString state)
		: base(empireIndex)
	{
		this.FleetGUID = fleetGUID;
		this.ShipDesigns = shipDesigns;
		this.State = state;
	}

	public override StaticString Path
	{
		get
		{
			return OrderRetrofitMinorFleet.AuthenticationPath;
		}
	}

	public GameEntityGUID FleetGUID { get; set; }

	public StaticString[] ShipDesigns { get; set; }

	public StaticString State { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.FleetGUID);
		// A null design array is written as count 0 and comes back as an empty array. Names that
		// convert to null strings are written empty.
		writer.Write(this.ShipDesigns != null ? this.ShipDesigns.Length : 0);
		for (int index = 0; this.ShipDesigns != null && index < this.ShipDesigns.Length; index++)
		{
			writer.Write((string)this.ShipDesigns[index] ?? string.Empty);
		}
		writer.Write((string)this.State ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGUID = reader.ReadUInt64();
		// The array is sized from the count in the stream before the names are read into it, so
		// the count and the names must match what Pack wrote.
		this.ShipDesigns = new StaticString[reader.ReadInt32()];
		for (int index = 0; index < this.ShipDesigns.Length; index++)
		{
			this.ShipDesigns[index] = reader.ReadString();
		}
		this.State = reader.ReadString();
	}
}
