using Xunit;

public class BattleTests
{
	[Fact]
	public void AGroundBattleIsJudgedByTheShiftInEachSidesShareOfManPower()
	{
		GroundBattleBattleReport report = new GroundBattleBattleReport();
		report.OpponentInitManPowers = new float[] { 60f, 40f };
		report.OpponentTotalManPowers = new float[] { 100f, 100f };
		report.OpponentFinalManPowers = new float[] { 30f, 10f };
		Assert.Equal(GroundBattleResult.MinorVictory, report.GetOpponentResult(GroundBattleOpponent.Attacker));
		Assert.Equal(GroundBattleResult.MinorDefeat, report.GetOpponentResult(GroundBattleOpponent.Defender));
		report.OpponentFinalManPowers = new float[] { 59f, 1f };
		Assert.Equal(GroundBattleResult.MajorVictory, report.GetOpponentResult(GroundBattleOpponent.Attacker));
		report.OpponentTotalManPowers = new float[] { 100f, 0f };
		report.OpponentFinalManPowers = new float[] { 5f, 0f };
		Assert.Equal(GroundBattleResult.DecisiveVictory, report.GetOpponentResult(GroundBattleOpponent.Attacker));
		Assert.Equal(GroundBattleResult.DecisiveDefeat, report.GetOpponentResult(GroundBattleOpponent.Defender));
	}
}
