/*
 * Carries an encounter GUID and a replay time limit, both publicly settable. Pack writes the GUID
 * as a ulong and then the limit as a double after the base data, and Unpack reads them in that
 * same order.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderReportEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderReportEncounter";

	public override StaticString Path { get { return OrderReportEncounter.AuthenticationPath; } }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Order.Control.Game)]
	public double ReplayTimeLimit { get; set; }

	/// <summary>
	/// Only the GUID is set here; ReplayTimeLimit stays 0 unless it is assigned before packing.
	/// </summary>
	public OrderReportEncounter(GameEntityGUID encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.ReplayTimeLimit);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ReplayTimeLimit = reader.ReadDouble();
	}
}
