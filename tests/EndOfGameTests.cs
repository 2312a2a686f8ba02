using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

[Collection("Start")]
public class EndOfGameTests
{
	[Fact]
	public void AGameOfSeveralTurnsWithNoInputDoesNotEnd()
	{
		int exitCode;
		string text = StartTests.Run(out exitCode, "-empires", "2", "-turns", "4", "-frames", "5000");
		Assert.True(exitCode == 0, text);
		Assert.Contains("[server] turn 3: GameServerState_Turn_Ended", text);
		Assert.DoesNotContain("GameServerState_DealWithGameEndingConditions", text);
		Assert.DoesNotContain("Game ended:", text);
	}

	// The complex test's twelve empires play on past their first turns: no victory cuts them short.
	[Fact]
	public void TheComplexTestPlaysPastItsFirstTurns()
	{
		int exitCode;
		string text;
		try
		{
			text = StartTests.Run(out exitCode, "-executetest", "RunComplexTest", "-frames", "6000");
		}
		finally
		{
			Cyrotor.Unity.Framework.Application.Registry.Clear();
		}

		Assert.True(text.Contains("Turn 3 has started"), text);
		Assert.DoesNotContain("has achieved victory", text);
		Assert.DoesNotContain("Game ended:", text);
	}

	[Fact]
	public void AnEmpireWithAColonyScoresMoreThanOneWithNone()
	{
		List<float> scores = new List<float>();
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			EndOfGameTests.Colonize(turn, empire);
			if (turn == 2)
			{
				foreach (MajorEmpire majorEmpire in ((Game)Services.GetService<IGameService>().Game).EnumerableMajorEmpires)
				{
					scores.Add(new GuiEmpire(majorEmpire).GetScore());
				}
			}
		});

		Assert.True(scores[0] > scores[1] && scores[1] == 0f, string.Join(", ", scores));
	}

	[Fact]
	public void AnEmpireReachingTheVictoryScoreWinsAloneEveryPlayerSeesItAndNoTurnIsPlayedAfterIt()
	{
		int victoryTurn = -1;
		bool otherEmpireWon = true;
		VictoryAchievedModalWindow window = null;
		string text = EconomyJobTests.Play(10, (turn, empire) =>
		{
			if (victoryTurn < 0 && ((MajorEmpire)empire).HasAchievedAnyVictory())
			{
				victoryTurn = turn;
				otherEmpireWon = ((MajorEmpire)((Game)Services.GetService<IGameService>().Game).Empires[1]).HasAchievedAnyVictory();
				window = Gui.GuiService.GetWindow<VictoryAchievedModalWindow>(false);
			}
			EndOfGameTests.Colonize(turn, empire);
		});

		Assert.True(victoryTurn > 2, text);
		Assert.False(otherEmpireWon);
		Assert.True(window.Visible);
		Assert.Equal("VictoryScore", window.VictoryType.ToString());
		Assert.Contains("Achievement unlocked: WIN_SCORE_VICTORY.", text);
		Assert.Contains("The game has ended: quitting.", text);
		Assert.DoesNotContain("[server] turn " + victoryTurn + ": GameServerState_Turn_Ended", text);
	}

	// After its victory the player's end-game summary holds the winner alone and its score.
	[Fact]
	public void AfterAVictoryThePlayersEndGameSummaryShowsTheWinner()
	{
		EndGameSummary summary = null;
		string text = EconomyJobTests.Play(10, (turn, empire) =>
		{
			if (summary == null && ((MajorEmpire)empire).HasAchievedAnyVictory())
			{
				summary = Gui.GuiService.GetWindow<VictoryScreen>(false).EndGameSummary;
			}
			EndOfGameTests.Colonize(turn, empire);
		});

		Assert.True(summary != null, text);
		GuiEndGameSummary guiSummary = new GuiEndGameSummary(summary);
		Assert.Equal("VictoryScore", summary.AchievedVictory.Name.ToString());
		Assert.Equal(new[] { guiSummary.PlayerEmpire }, guiSummary.WinnerEmpires);
		Assert.True(guiSummary.ScoreVictoryStatus.Score >= 30f, guiSummary.ScoreDescription);
	}

	// The player settles its home system with the mothership, then colonizes the system's other
	// planets, buying one out each turn: each colonized planet adds to the score.
	private static void Colonize(int turn, Empire empire)
	{
		if (turn == 1)
		{
			Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
			StarSystemNode node = (StarSystemNode)((Game)Services.GetService<IGameService>().Game).Galaxy.GetGameNode(fleet.NodePosition);
			EntityActionDefinition superColonize = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference);
			EconomyJobTests.PostAsThePlayer(new OrderEntityAction(empire.Index, superColonize, fleet, new EntityActionContext_Planet(node.Planets[0])));
		}
		else if (turn >= 2)
		{
			ColonizedStarSystem homeSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
			ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(homeSystem);
			if (turn == 2)
			{
				foreach (Planet planet in homeSystem.Node.Planets.FindAll(planet => !planet.IsColonized))
				{
					EconomyJobTests.PostAsThePlayer(new OrderQueuePlanetColonizationConstruction(empire.Index, homeSystem.GUID, planet.GetColonizationConstructible(empire, null).Name, planet.GUID));
				}
			}
			else if (queue.PendingConstructions.Count > 0)
			{
				EconomyJobTests.PostAsThePlayer(new OrderBuyoutConstruction(empire.Index, homeSystem.GUID, queue.PendingConstructions[0].GUID, "EmpireMoney", false));
			}
		}
	}
}
