/*
 * Sends a ground battle's report together with the battle GUID and a replay time limit. The
 * constructor does not set ReplayTimeLimit, so it stays 0 unless assigned.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderGroundBattleReport : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderGroundBattleReport";

	public GroundBattleBattleReport BattleReport { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderGroundBattleReport.AuthenticationPath;
		}
	}

	[Flow(Control.Timed)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Flow(Control.Timed)]
	public double ReplayTimeLimit { get; set; }

	public OrderGroundBattleReport(GameEntityGUID groundBattleGUID, GroundBattleBattleReport battleReport)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.BattleReport = battleReport;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.ReplayTimeLimit);
		// The report packs its own bytes after the two fixed fields, so BattleReport must be
		// non-null here and its Pack and Unpack must agree.
		this.BattleReport.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.ReplayTimeLimit = reader.ReadDouble();
		// A fresh report is built each time and fills itself from the stream, picking up right
		// after the time limit.
		this.BattleReport = new GroundBattleBattleReport();
		this.BattleReport.Unpack(reader);
	}
}
