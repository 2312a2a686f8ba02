/*
 * Carries the GUIDs of an attacking garrison, a defending garrison, an orbit node and the
 * encounter, plus an arena definition name, a replay empire GUID and a setup time limit, and
 * writes them to a binary stream after the base order's data. Unpack reads the fields back in
 * exactly the order Pack writes them, so the two methods must change together.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateEncounter";

	public override StaticString Path { get { return OrderCreateEncounter.AuthenticationPath; } }

	[Order.Flow(Order.Control.Context)]
	public GameEntityGUID AttackerGUID { get; private set; }

	[Order.Flow(Order.Control.Context)]
	public GameEntityGUID DefenderGUID { get; private set; }

	[Order.Flow(Order.Control.Context)]
	public GameEntityGUID OrbitGUID { get; private set; }

	[Order.Flow(Order.Control.Feedback)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Order.Control.Game)]
	public StaticString EncounterArenaDefinitionName { get; set; }

	[Order.Flow(Order.Control.Game)]
	public GameEntityGUID ReplayEmpireGUID { get; set; }

	[Order.Flow(Order.Control.Game)]
	public double SetupTimeLimit { get; set; }

	/// <summary>
	/// Only the GUIDs of the attacker, defender and orbit are kept, not the objects; the arena
	/// name, replay empire and time limit stay at their defaults until set through their public
	/// setters.
	/// </summary>
	public OrderCreateEncounter(Garrison attacker, Garrison defender, GameNode orbit, GameEntityGUID encounterGUID)
	{
		this.AttackerGUID = attacker.GUID;
		this.DefenderGUID = defender.GUID;
		this.OrbitGUID = orbit.GUID;
		this.EncounterGUID = encounterGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.AttackerGUID);
		writer.Write((ulong)this.DefenderGUID);
		writer.Write((ulong)this.OrbitGUID);
		writer.Write((ulong)this.EncounterGUID);
		// A null arena name is sent as an empty string because BinaryWriter.Write(string) does not
		// accept null; Unpack assigns the name only when the string it reads is non-empty.
		if (this.EncounterArenaDefinitionName != null)
		{
			writer.Write(this.EncounterArenaDefinitionName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		writer.Write((ulong)this.ReplayEmpireGUID);
		writer.Write(this.SetupTimeLimit);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AttackerGUID = (GameEntityGUID)reader.ReadUInt64();
		this.DefenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.OrbitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		string text = reader.ReadString();
		if (!string.IsNullOrEmpty(text))
		{
			this.EncounterArenaDefinitionName = text;
		}
		this.ReplayEmpireGUID = (GameEntityGUID)reader.ReadUInt64();
		this.SetupTimeLimit = reader.ReadDouble();
	}

	/// <summary>
	/// Lists the four GUIDs after the base description; the arena name, replay empire and time
	/// limit are left out.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}, Attacker#{1}, Defender#{2}, Orbit#{3}, Encounter#{4}", new object[]
		{
			base.ToString(),
			this.AttackerGUID,
			this.DefenderGUID,
			this.OrbitGUID,
			this.EncounterGUID
		});
	}
}
