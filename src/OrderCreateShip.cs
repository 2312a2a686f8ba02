/*
 * Requests building one ship from a ship design into a garrison, keeping only their GUIDs.
 * ShipGUID starts as GameEntityGUID.Zero and can be set later. Pack and Unpack carry the three
 * GUIDs as 8-byte values in the order ship, design, garrison.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCreateShip : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateShip";

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.ClientRead)]
	public GameEntityGUID ShipGUID
	{
		get;
		set;
	}

	[Flow(Order.Control.ServerRead)]
	public GameEntityGUID ShipDesignGUID
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public GameEntityGUID GarrisonGUID
	{
		get;
		private set;
	}

	/// <summary>
	/// shipDesign and garrison are dereferenced to read their GUIDs, so both must be non-null.
	/// </summary>
	public OrderCreateShip(int empireIndex, ShipDesign shipDesign, Garrison garrison)
		: base(empireIndex)
	{
		ShipGUID = GameEntityGUID.Zero;
		ShipDesignGUID = shipDesign.GUID;
		GarrisonGUID = garrison.GUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)ShipGUID);
		writer.Write((ulong)ShipDesignGUID);
		writer.Write((ulong)GarrisonGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ShipGUID = (GameEntityGUID)reader.ReadUInt64();
		ShipDesignGUID = (GameEntityGUID)reader.ReadUInt64();
		GarrisonGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
