using Xunit;

[Collection("Start")]
public class EndOfGameTests
{
	[Fact]
	public void AnEmpireMeetingTheDataVictoryWinsForAllAndUnlocksItsAchievement()
	{
		int exitCode;
		string text = StartTests.Run(out exitCode, "-empires", "2", "-turns", "4", "-frames", "5000");
		Assert.Contains("[server] turn 2: GameServerState_DealWithGameEndingConditions", text);
		Assert.Contains("Game ended: VictoryTime.", text);
		Assert.Contains("Achievement unlocked: WIN_TIME_VICTORY.", text);
		Assert.DoesNotContain("VictoryEconomic", text);
	}
}
