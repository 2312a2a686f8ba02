/*
 * Carries a marketplace event name and a duration as a serializable order. Pack writes the base
 * fields, then the name, then the duration as an int, and Unpack reads them back in that same
 * order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderStartMarketplaceEvent : Cyrotor.Unity.Game.Orders.Order
{
	public OrderStartMarketplaceEvent(StaticString eventName)
	{
		this.EventName = eventName;
	}

	public static StaticString AuthenticationPath = "GameClient/OrderStartMarketplaceEvent";

	public override StaticString Path
	{
		get
		{
			return OrderStartMarketplaceEvent.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public StaticString EventName { get; private set; }

	/// <summary>
	/// The constructor does not set this, so it stays 0 unless it is assigned before packing.
	/// </summary>
	[Order.Flow(Order.Control.Optional)]
	public int Duration { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EventName);
		writer.Write(this.Duration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EventName = reader.ReadString();
		this.Duration = reader.ReadInt32();
	}
}
