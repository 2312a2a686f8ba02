/*
 * Describes a ground battle between a defending colonized star system and an attacking fleet, with
 * optional strategy names and a replay flag, as a serialized order. The short constructor leaves
 * both strategies empty and the flag false. The longer one chains to it, then sets both strategies
 * and marks the order as replayed. Pack and Unpack walk the same seven fields in the same order
 * after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateGroundBattle : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateGroundBattle";

	public override StaticString Path
	{
		get
		{
			return OrderCreateGroundBattle.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public GameEntityGUID DefenderColonizedStarSystemGUID { get; private set; }

	[Flow(Control.Replicable)]
	public GameEntityGUID AttackerFleetGUID { get; private set; }

	[Flow(Control.Replicable)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Flow(Control.Replicable)]
	public GameEntityGUID ReplayEmpireGUID { get; set; }

	[Flow(Control.Ungroupable)]
	public StaticString AttackerStrategy { get; set; }

	[Flow(Control.Ungroupable)]
	public StaticString DefenderStrategy { get; set; }

	[Flow(Control.Ungroupable)]
	public bool HasBeenReplayed { get; set; }

	/// <summary>
	/// The defender system must be non-null, since its GUID is read here. ReplayEmpireGUID is set
	/// by neither constructor and keeps its default until assigned.
	/// </summary>
	public OrderCreateGroundBattle(GameEntityGUID groundBattleGUID, ColonizedStarSystem defenderColonizedStarSystem, GameEntityGUID attackerFleetGUID)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.DefenderColonizedStarSystemGUID = defenderColonizedStarSystem.GUID;
		this.AttackerFleetGUID = attackerFleetGUID;
		this.DefenderStrategy = StaticString.Empty;
		this.AttackerStrategy = StaticString.Empty;
	}

	public OrderCreateGroundBattle(GameEntityGUID groundBattleGUID, ColonizedStarSystem defenderColonizedStarSystem, GameEntityGUID attackerFleetGUID, StaticString attackerStrategy, StaticString defenderStrategy) : this(groundBattleGUID, defenderColonizedStarSystem, attackerFleetGUID)
	{
		this.AttackerStrategy = attackerStrategy;
		this.DefenderStrategy = defenderStrategy;
		this.HasBeenReplayed = true;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Each GUID goes out as a 64-bit value, which is why Unpack reads them with ReadUInt64 in
		// this same order.
		writer.Write(this.DefenderColonizedStarSystemGUID);
		writer.Write(this.AttackerFleetGUID);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.ReplayEmpireGUID);
		// Strategy names follow all four GUIDs as strings and come back through ReadString, before
		// the replay flag.
		writer.Write(this.AttackerStrategy);
		writer.Write(this.DefenderStrategy);
		writer.Write(this.HasBeenReplayed);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefenderColonizedStarSystemGUID = reader.ReadUInt64();
		this.AttackerFleetGUID = reader.ReadUInt64();
		this.GroundBattleGUID = reader.ReadUInt64();
		this.ReplayEmpireGUID = reader.ReadUInt64();
		this.AttackerStrategy = reader.ReadString();
		this.DefenderStrategy = reader.ReadString();
		this.HasBeenReplayed = reader.ReadBoolean();
	}
}
