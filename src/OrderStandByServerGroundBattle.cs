/*
 * Carries a single server ground battle GUID, and Path returns the GameClient path string held in
 * AuthenticationPath. Pack and Unpack handle only the base fields and that GUID.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderStandByServerGroundBattle : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderDestroyServerGroundBattle";

	public override StaticString Path
	{
		get
		{
			return OrderStandByServerGroundBattle.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public GameEntityGUID ServerGroundBattleGUID { get; set; }

	public OrderStandByServerGroundBattle(GameEntityGUID serverGroundBattleGUID)
	{
		this.ServerGroundBattleGUID = serverGroundBattleGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ServerGroundBattleGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ServerGroundBattleGUID = reader.ReadUInt64();
	}
}
