/*
 * Sets an encounter's state, identified by its GUID. Pack writes the GUID as a 64-bit value and
 * the state as a 32-bit integer, and Unpack reads them back in that order, casting the integer to
 * the state enum.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterState : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderSetEncounterState";

	public override StaticString Path
	{
		get
		{
			return OrderSetEncounterState.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Flow(Control.Replicable)]
	public EncounterState State { get; private set; }

	public OrderSetEncounterState(GameEntityGUID encounterGUID, EncounterState state)
	{
		this.EncounterGUID = encounterGUID;
		this.State = state;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		writer.Write((int)this.State);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		this.State = (EncounterState)reader.ReadInt32();
	}
}
