/*
 * Changes the quantity of a tradable identified by a 64-bit UID. Pack writes the Int32 quantity
 * before the UID, and Unpack must read them in that order. The constructor takes the UID first,
 * which does not affect the order on the wire.
 */
using System.IO;
using Cyrotor;

public class OrderAddTradableQuantity : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderAddTradableQuantity";

	public OrderAddTradableQuantity(ulong tradableUID, int quantity)
	{
		this.Quantity = quantity;
		this.TradableUID = tradableUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddTradableQuantity.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public int Quantity { get; protected set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public ulong TradableUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Quantity);
		writer.Write(this.TradableUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Quantity = reader.ReadInt32();
		this.TradableUID = reader.ReadUInt64();
	}
}
