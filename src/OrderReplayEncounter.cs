/*
 * Asks for a replay of one encounter identified by its GUID, which is appended after the base
 * order's data as a ulong and read back from the same position. Its authentication path uses the
 * GameClient prefix rather than GameServer.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderReplayEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderReplayEncounter";

	public override StaticString Path { get { return OrderReplayEncounter.AuthenticationPath; } }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID { get; private set; }

	public OrderReplayEncounter(GameEntityGUID encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
