/*
 * Returns an order together with a PostOrderResponse code; the code is written first as an Int32,
 * then the order through GameOrderPacking, and Unpack reads them back in that same order.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

/// <summary>
/// The server's answer to an order it did not pass on to the clients.
/// </summary>
public class GameServerPostOrderResponseMessage : GameServerMessage
{
	public GameServerPostOrderResponseMessage() : base(GameServerMessageID.PostOrderResponse)
	{
	}

	public GameServerPostOrderResponseMessage(Cyrotor.Unity.Game.Orders.Order order, PostOrderResponse response) : this()
	{
		this.Order = order;
		this.Response = response;
	}

	public Cyrotor.Unity.Game.Orders.Order Order { get; private set; }

	public PostOrderResponse Response { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.Response);
		// On the wire the response comes before the order, the reverse of the constructor's
		// argument order, so readers must follow this order and not the parameter order.
		GameOrderPacking.Pack(writer, this.Order);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Response = (PostOrderResponse)reader.ReadInt32();
		this.Order = GameOrderPacking.Unpack(reader);
	}
}
