/*
 * Carries the GUIDs of ships to repair, as an array written as its length followed by one 8-byte
 * value per ship.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Repairs ships.
/// </summary>
public class OrderRepairShips : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderRepairShips";

	public OrderRepairShips()
	{
	}

	public OrderRepairShips(int empireIndex, GameEntityGUID[] shipsGUID)
		: base(empireIndex)
	{
		this.ShipsGUID = shipsGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderRepairShips.AuthenticationPath;
		}
	}

	public GameEntityGUID[] ShipsGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null array is written as length 0, so Unpack yields an empty array in that case, not
		// null.
		writer.Write(this.ShipsGUID != null ? this.ShipsGUID.Length : 0);
		for (int index = 0; this.ShipsGUID != null && index < this.ShipsGUID.Length; index++)
		{
			writer.Write((ulong)this.ShipsGUID[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The array size comes from the count in the stream, and the loop fills exactly that many
		// entries.
		this.ShipsGUID = new GameEntityGUID[reader.ReadInt32()];
		for (int index = 0; index < this.ShipsGUID.Length; index++)
		{
			this.ShipsGUID[index] = reader.ReadUInt64();
		}
	}
}
