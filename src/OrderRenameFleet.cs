/*
 * Carries a fleet GUID and the new name to give that fleet. Pack writes the GUID, then the name,
 * after the base order data, and Unpack reads them in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Gives a fleet a new name.
/// </summary>
public class OrderRenameFleet : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderRenameFleet";

	public OrderRenameFleet()
	{
	}

	public OrderRenameFleet(int empireIndex, GameEntityGUID fleetGUID, string fleetName)
		: base(empireIndex)
	{
		this.FleetGUID = fleetGUID;
		this.FleetName = fleetName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderRenameFleet.AuthenticationPath;
		}
	}

	public GameEntityGUID FleetGUID { get; set; }

	public string FleetName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.FleetGUID);
		// A null name is written as an empty string, so after Unpack the name is empty rather than
		// null.
		writer.Write(this.FleetName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGUID = reader.ReadUInt64();
		this.FleetName = reader.ReadString();
	}
}
