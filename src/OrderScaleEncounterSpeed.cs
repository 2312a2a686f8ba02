/*
 * Carries an encounter GUID and a float speed scale factor. Pack writes them after the base data
 * as a ulong and a single-precision float, and Unpack reads them back in the same order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderScaleEncounterSpeed : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderScaleEncounterSpeed";

	public override StaticString Path { get { return OrderScaleEncounterSpeed.AuthenticationPath; } }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public float SpeedScaleFactor { get; private set; }

	/// <summary>
	/// The constructor is marked Obsolete with a message saying speed changes belong on the client
	/// side; the factor is stored as given, with no range check, so zero or negative values pass
	/// through.
	/// </summary>
	[Obsolete("Encounter speed change should be client side")]
	public OrderScaleEncounterSpeed(GameEntityGUID encounterGUID, float speedScaleFactor)
	{
		this.EncounterGUID = encounterGUID;
		this.SpeedScaleFactor = speedScaleFactor;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.SpeedScaleFactor);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.SpeedScaleFactor = reader.ReadSingle();
	}
}
