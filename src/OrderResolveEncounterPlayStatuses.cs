/*
 * Asks for the play statuses of one encounter to be resolved, identified only by the encounter
 * GUID. Pack appends that GUID as a ulong after the base order's data, and Unpack reads it back
 * from the same position.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderResolveEncounterPlayStatuses : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderResolveEncounterPlayStatuses";

	public override StaticString Path { get { return OrderResolveEncounterPlayStatuses.AuthenticationPath; } }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID { get; private set; }

	public OrderResolveEncounterPlayStatuses(GameEntityGUID encounterGUID)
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
