/*
 * Wraps one game order for the clients; after the base fields, the order's own layout is left
 * entirely to GameOrderPacking on both sides.
 */
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

/// <summary>
/// An order the server accepted, sent to every client to process.
/// </summary>
public class GameServerPostOrderMessage : GameServerMessage
{
	public GameServerPostOrderMessage() : base(GameServerMessageID.PostOrder)
	{
	}

	public GameServerPostOrderMessage(Cyrotor.Unity.Game.Orders.Order order) : this()
	{
		this.Order = order;
	}

	public Cyrotor.Unity.Game.Orders.Order Order { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Nothing else marks where the order starts or ends, so GameOrderPacking.Unpack must read
		// back exactly what Pack writes.
		GameOrderPacking.Pack(writer, this.Order);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Order = GameOrderPacking.Unpack(reader);
	}
}
