/*
 * Defines an order that puts ships of one design on the market. It carries the empire index, the
 * design model, a count and two optional arrays of identifiers. Pack and Unpack write and read
 * these in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Puts ships of a design for sale on the market.
/// </summary>
public class OrderPutShipOnMarket : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderPutShipOnMarket";

	public OrderPutShipOnMarket(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderPutShipOnMarket.AuthenticationPath;
		}
	}

	public uint ShipDesignModel { get; set; }

	public int Count { get; set; }

	public GameEntityGUID[] ShipGUIDs { get; set; }

	public ulong[] UIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.ShipDesignModel);
		writer.Write(this.Count);
		// A length of -1 marks a null array, so a null array and an empty one survive the round
		// trip apart. A null ShipGUIDs writes -1 and no elements, while an empty array writes 0.
		writer.Write((this.ShipGUIDs != null) ? this.ShipGUIDs.Length : -1);
		for (int index = 0; this.ShipGUIDs != null && index < this.ShipGUIDs.Length; index++)
		{
			writer.Write((ulong)this.ShipGUIDs[index]);
		}
		writer.Write((this.UIDs != null) ? this.UIDs.Length : -1);
		for (int index = 0; this.UIDs != null && index < this.UIDs.Length; index++)
		{
			writer.Write(this.UIDs[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ShipDesignModel = reader.ReadUInt32();
		this.Count = reader.ReadInt32();
		int shipGUIDsLength = reader.ReadInt32();
		// For a length of -1, the array is set to null and the loop below does not run. For a
		// length of 3, three ulongs are read into a new array.
		this.ShipGUIDs = (shipGUIDsLength >= 0) ? new GameEntityGUID[shipGUIDsLength] : null;
		for (int index = 0; index < shipGUIDsLength; index++)
		{
			this.ShipGUIDs[index] = reader.ReadUInt64();
		}
		int uIDsLength = reader.ReadInt32();
		// UIDs follows the same -1 rule as ShipGUIDs and is read after it, matching the order Pack
		// used.
		this.UIDs = (uIDsLength >= 0) ? new ulong[uIDsLength] : null;
		for (int index = 0; index < uIDsLength; index++)
		{
			this.UIDs[index] = reader.ReadUInt64();
		}
	}
}
