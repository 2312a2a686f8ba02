using System;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

/// <summary>
/// An order a client posts to the server. The order travels as its type name and its own packed
/// fields.
/// </summary>
public class GameClientPostOrderMessage : GameClientMessage
{
	public GameClientPostOrderMessage() : base(GameClientMessageID.PostOrder)
	{
	}

	public GameClientPostOrderMessage(Cyrotor.Unity.Game.Orders.Order order) : this()
	{
		this.Order = order;
	}

	public Cyrotor.Unity.Game.Orders.Order Order { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		GameOrderPacking.Pack(writer, this.Order);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Order = GameOrderPacking.Unpack(reader);
	}
}
