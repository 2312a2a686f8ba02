/*
 * Delivers the initial spawn report for a ground battle, along with its GUID and a setup time
 * limit that the constructor leaves at 0 until assigned. The nested report is written last, after
 * the GUID and time limit, so it must be non-null when packing. Unpack builds a new report and
 * lets it read its own bytes.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderGroundBattleSetup : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderGroundBattleSetup";

	public GroundBattleSpawnReport SpawnReport { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderGroundBattleSetup.AuthenticationPath;
		}
	}

	[Flow(Control.PostInitialization)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Flow(Control.Timed)]
	public double SetupTimeLimit { get; set; }

	public OrderGroundBattleSetup(GameEntityGUID groundBattleGUID, GroundBattleSpawnReport spawnReport)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.SpawnReport = spawnReport;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.SetupTimeLimit);
		this.SpawnReport.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.SetupTimeLimit = reader.ReadDouble();
		this.SpawnReport = new GroundBattleSpawnReport();
		this.SpawnReport.Unpack(reader);
	}
}
