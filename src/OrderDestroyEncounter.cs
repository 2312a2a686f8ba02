/*
 * Names the encounter to destroy by its GUID, the only field this order adds beyond the base
 * order. Pack writes it as a ulong right after the base data, and Unpack reads it back from the
 * same position.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderDestroyEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDestroyEncounter";

	public override StaticString Path { get { return OrderDestroyEncounter.AuthenticationPath; } }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID { get; set; }

	public OrderDestroyEncounter(GameEntityGUID encounterGUID)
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
