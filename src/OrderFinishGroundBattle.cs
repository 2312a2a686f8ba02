/*
 * Reports how a ground battle finished, carrying the battle GUID, its end state and a time limit
 * for choosing the outcome. The constructor sets only the first two, so OutcomeTimeLimit stays 0
 * unless it is assigned before packing.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderFinishGroundBattle : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderFinishGroundBattle";

	public override StaticString Path
	{
		get
		{
			return OrderFinishGroundBattle.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Flow(Control.Replicable)]
	public GroundBattleState State { get; set; }

	[Flow(Control.Timed)]
	public double OutcomeTimeLimit { get; set; }

	public OrderFinishGroundBattle(GameEntityGUID groundBattleGUID, GroundBattleState state)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.State = state;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		// The state is written as a 32-bit integer and cast back from ReadInt32 in Unpack.
		writer.Write((int)this.State);
		writer.Write(this.OutcomeTimeLimit);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.State = (GroundBattleState)reader.ReadInt32();
		this.OutcomeTimeLimit = reader.ReadDouble();
	}
}
