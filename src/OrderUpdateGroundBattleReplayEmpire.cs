/*
 * Updates which empire replays a ground battle, carrying the battle GUID and the replay empire
 * GUID. The constructor sets only the battle GUID, so ReplayEmpireGUID keeps its default until
 * assigned. Both are written as 64-bit values and read back with ReadUInt64 in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateGroundBattleReplayEmpire : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderUpdateGroundBattleReplayEmpire";

	public override StaticString Path
	{
		get
		{
			return OrderUpdateGroundBattleReplayEmpire.AuthenticationPath;
		}
	}

	[Flow(Control.PostInitialization)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Flow(Control.Timed)]
	public GameEntityGUID ReplayEmpireGUID { get; set; }

	public OrderUpdateGroundBattleReplayEmpire(GameEntityGUID groundBattleGUID)
	{
		this.GroundBattleGUID = groundBattleGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.ReplayEmpireGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.ReplayEmpireGUID = reader.ReadUInt64();
	}
}
