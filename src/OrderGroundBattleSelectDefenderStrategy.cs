/*
 * Sends the defender's chosen strategy name for one ground battle under a GameClient path. The
 * public constructor takes typed values. The private one takes a raw ulong and string, which
 * implicit conversions turn into the GUID and StaticString. Pack writes the GUID before the name,
 * and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderGroundBattleSelectDefenderStrategy : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderGroundBattleSelectDefenderStrategy";

	public override StaticString Path
	{
		get
		{
			return OrderGroundBattleSelectDefenderStrategy.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public StaticString DefenderStrategyName { get; private set; }

	[Flow(Control.Timed)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	public OrderGroundBattleSelectDefenderStrategy(GameEntityGUID groundBattleGUID, StaticString defenderStrategyName)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.DefenderStrategyName = defenderStrategyName;
	}

	private OrderGroundBattleSelectDefenderStrategy(ulong groundBattleGUID, string defenderStrategyName)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.DefenderStrategyName = defenderStrategyName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.DefenderStrategyName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.DefenderStrategyName = reader.ReadString();
	}

	public override string ToString()
	{
		// The log line shows the base order text, then the battle GUID and the strategy name.
		return string.Format("{0}; GroundBattleGUID:{1}, DefenderStrategyName:{2}", base.ToString(), this.GroundBattleGUID, this.DefenderStrategyName);
	}
}
