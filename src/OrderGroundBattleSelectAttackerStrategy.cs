/*
 * Sends the attacker's chosen strategy name for one ground battle under a GameClient path. The
 * public constructor takes typed values. The private one takes a raw ulong and string, which
 * implicit conversions turn into the GUID and StaticString. Pack writes the GUID before the name,
 * and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderGroundBattleSelectAttackerStrategy : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderGroundBattleSelectAttackerStrategy";

	public override StaticString Path
	{
		get
		{
			return OrderGroundBattleSelectAttackerStrategy.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public StaticString AttackerStrategyName { get; private set; }

	[Flow(Control.Timed)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	public OrderGroundBattleSelectAttackerStrategy(GameEntityGUID groundBattleGUID, StaticString attackerStrategyName)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.AttackerStrategyName = attackerStrategyName;
	}

	private OrderGroundBattleSelectAttackerStrategy(ulong groundBattleGUID, string attackerStrategyName)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.AttackerStrategyName = attackerStrategyName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.AttackerStrategyName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.AttackerStrategyName = reader.ReadString();
	}

	public override string ToString()
	{
		// The log line shows the base order text, then the battle GUID and the strategy name.
		return string.Format("{0}; GroundBattleGUID:{1}, AttackerStrategyName:{2}", base.ToString(), this.GroundBattleGUID, this.AttackerStrategyName);
	}
}
