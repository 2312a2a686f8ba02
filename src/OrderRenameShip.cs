/*
 * Carries a ship GUID and a new ship name, taken from the entity and the string given to the
 * constructor.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Gives a ship a new name.
/// </summary>
public class OrderRenameShip : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderRenameShip";

	public OrderRenameShip()
	{
	}

	public OrderRenameShip(int empireIndex, IGameEntity ship, string shipName)
		: base(empireIndex)
	{
		this.ShipGUID = ship.GUID;
		this.ShipName = shipName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderRenameShip.AuthenticationPath;
		}
	}

	public GameEntityGUID ShipGUID { get; set; }

	public string ShipName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ShipGUID);
		// Writing an empty string for a null name keeps ReadString in Unpack in step. The name
		// then arrives as empty, not null.
		writer.Write(this.ShipName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipGUID = reader.ReadUInt64();
		this.ShipName = reader.ReadString();
	}
}
