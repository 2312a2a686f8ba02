/*
 * Carries the GUID of one operation as an order, with no empire index passed to the base
 * constructor. Pack and Unpack move that GUID as a raw 64-bit value after the base fields, and
 * Path returns the static AuthenticationPath.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderFakeHackingOperationTurnEnd : Cyrotor.Unity.Game.Orders.Order
{
	public OrderFakeHackingOperationTurnEnd(GameEntityGUID operationGUID)
	{
		this.OperationGUID = operationGUID;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderFakeHackingOperationTurnEnd.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID OperationGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Written after the base fields, so Unpack, which reads the base fields first, finds the
		// GUID at the same offset.
		writer.Write((ulong)this.OperationGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.OperationGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}; OperationGUID:{1}", base.ToString(), this.OperationGUID);
	}

	public static Cyrotor.StaticString AuthenticationPath = "GameClient/OrderFakeHackingOperationTurnEnd";
}
