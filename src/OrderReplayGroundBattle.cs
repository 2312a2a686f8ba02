/*
 * Carries a ground battle GUID and whether its replay is refused, with an empire index stored by
 * this class. Pack writes the index, the GUID and the flag after the base data, and Unpack reads
 * them in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Asks to replay a ground battle, or refuses the replay.
/// </summary>
public class OrderReplayGroundBattle : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderReplayGroundBattle";

	public OrderReplayGroundBattle(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderReplayGroundBattle(GameEntityGUID groundBattleGUID, bool isReplayRefused)
	{
		// This constructor takes no empire index and sets it to -1.
		this.EmpireIndex = -1;
		this.GroundBattleGUID = groundBattleGUID;
		this.IsReplayRefused = isReplayRefused;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderReplayGroundBattle.AuthenticationPath;
		}
	}

	public GameEntityGUID GroundBattleGUID { get; set; }

	public bool IsReplayRefused { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.GroundBattleGUID);
		// BinaryWriter writes the flag as a single byte, and Unpack reads it back with
		// ReadBoolean.
		writer.Write(this.IsReplayRefused);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.GroundBattleGUID = reader.ReadUInt64();
		this.IsReplayRefused = reader.ReadBoolean();
	}
}
