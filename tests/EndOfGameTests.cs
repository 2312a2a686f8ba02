/*
 * Plays whole games, either from the command line or through EconomyJobTests.Play with a per-turn
 * callback, to check when a game ends and what follows a victory. Games with no input or with the
 * complex test's setup must play on, and a colony must lift an empire's score. Building the
 * victory wonder must end the game for one empire alone, with the victory window and victory
 * screen showing it. BuildTheVictoryWonder and Colonize script the player's orders turn by turn.
 * The Start collection keeps these tests from running in parallel with others in it.
 */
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
		// Two empires, four turns and a cap of 5000 frames; the returned log is both the failure
		// message and the text the assertions search.
		string text = StartTests.Run(out exitCode, "-empires", "2", "-turns", "4", "-frames", "5000");
		Assert.True(exitCode == 0, text);
		Assert.Contains("[server] turn 3: GameServerState_Turn_Ended", text);
		// Turn 3 ends without the server ever entering the state that deals with game-ending
		// conditions.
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
			// The registry is cleared even when Run throws, so later tests in the collection start
			// from an empty one.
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
				// At turn 2, after Colonize has posted that turn's orders, each major empire's
				// score is taken in enumeration order; the assertion expects the first higher and
				// the second at exactly 0.
				foreach (MajorEmpire majorEmpire in ((Game)Services.GetService<IGameService>().Game).EnumerableMajorEmpires)
				{
					scores.Add(new GuiEmpire(majorEmpire).GetScore());
				}
			}
		});

		Assert.True(scores[0] > scores[1] && scores[1] == 0f, string.Join(", ", scores));
	}

	[Fact]
	public void AnEmpireBuildingTheVictoryWonderWinsAloneEveryPlayerSeesItAndNoTurnIsPlayedAfterIt()
	{
		int victoryTurn = -1;
		bool otherEmpireWon = true;
		VictoryAchievedModalWindow window = null;
		string text = EconomyJobTests.Play(6, (turn, empire) =>
		{
			// Victory is checked before this turn's orders, and only the first time it appears;
			// otherEmpireWon starts true, so its assertion fails unless it is set here.
			if (victoryTurn < 0 && ((MajorEmpire)empire).HasAchievedAnyVictory())
			{
				victoryTurn = turn;
				otherEmpireWon = ((MajorEmpire)((Game)Services.GetService<IGameService>().Game).Empires[1]).HasAchievedAnyVictory();
				window = Gui.GuiService.GetWindow<VictoryAchievedModalWindow>(false);
			}
			EndOfGameTests.BuildTheVictoryWonder(turn, empire);
		});

		// The wonder is queued at turn 2 and bought out at turn 3, so the victory is expected in a
		// later turn's callback.
		Assert.True(victoryTurn > 2, text);
		Assert.False(otherEmpireWon);
		Assert.True(window.Visible);
		Assert.Equal("VictoryWonder", window.VictoryType.ToString());
		Assert.Contains("Achievement unlocked: WIN_WONDER_VICTORY.", text);
		Assert.Contains("The game has ended: quitting.", text);
		// No end-of-turn line for the victory turn means the game stopped within that turn.
		Assert.DoesNotContain("[server] turn " + victoryTurn + ": GameServerState_Turn_Ended", text);
	}

	// After its victory the player's end-game summary holds the winner alone; the victory screen
	// shows it with the scores and a graph step for each turn played.
	[Fact]
	public void AfterAVictoryTheVictoryScreenShowsTheWinnerTheScoresAndAGraphStepATurn()
	{
		EndGameSummary summary = null;
		VictoryScreen screen = null;
		string text = EconomyJobTests.Play(6, (turn, empire) =>
		{
			if (summary == null && ((MajorEmpire)empire).HasAchievedAnyVictory())
			{
				screen = Gui.GuiService.GetWindow<VictoryScreen>(false);
				summary = screen.EndGameSummary;
			}
			EndOfGameTests.BuildTheVictoryWonder(turn, empire);
		});

		Assert.True(summary != null, text);
		GuiEndGameSummary guiSummary = new GuiEndGameSummary(summary);
		Assert.Equal("VictoryWonder", summary.AchievedVictory.Name.ToString());
		Assert.Equal(new[] { guiSummary.PlayerEmpire }, guiSummary.WinnerEmpires);
		Assert.True(screen.Visible && screen.ScoresPanel.AgeTransform.Visible);
		VictoryScreenEmpireToggle[] toggles = screen.ScoresPanel.EmpireRadioGroup.TogglesTable.GetChildren<VictoryScreenEmpireToggle>(true).FindAll(toggle => toggle.AgeTransform.Visible).ToArray();
		// Among the visible empire toggles, only the first carries the winner icon.
		Assert.Equal(new[] { true, false }, System.Array.ConvertAll(toggles, toggle => toggle.WinnerIcon.Visible));
		Assert.True(screen.ScoresPanel.Graphs.HistorySection.Visible);
		List<VictoryScreenGraph> graphs = screen.ScoresPanel.Graphs.GraphsGroup.GetChildren<VictoryScreenGraph>(true);
		// One polyline point per turn played.
		Assert.Equal(summary.TurnNb, graphs[0].Polyline.Points.Length);
		// The player's score rises from 0 once its home system is settled; the other empire's stays flat.
		Assert.True(graphs[0].Polyline.Points[0].y > graphs[0].Polyline.Points[summary.TurnNb - 1].y, text);
		Assert.Equal(graphs[1].Polyline.Points[0].y, graphs[1].Polyline.Points[summary.TurnNb - 1].y);
	}

	// The player settles its home system, builds the victory wonder from the planets panel and
	// completes it at once as the construction line's god mode does.
	private static void BuildTheVictoryWonder(int turn, Empire empire)
	{
		if (turn == 1)
		{
			EconomyJobTests.SuperColonize(empire);
			// Turn 1 only settles the home system; the planets panel and the buyout come in the
			// next two turns.
			return;
		}
		ColonizedStarSystem homeSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
		ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(homeSystem);
		if (turn == 2)
		{
			EconomyJobTests.BuildFromThePlanetsPanel(homeSystem.Node.Planets[0], "PlanetImprovementVictoryWonder");
		}
		else if (turn == 3)
		{
			// Buys out the first pending construction with EmpireMoney, passing true where
			// Colonize passes false.
			EconomyJobTests.PostAsThePlayer(new OrderBuyoutConstruction(empire.Index, homeSystem.GUID, queue.PendingConstructions[0].GUID, "EmpireMoney", true));
		}
	}

	// The player settles its home system with the mothership, then colonizes the system's other
	// planets, buying one out each turn: each colonized planet adds to the score.
	internal static void Colonize(int turn, Empire empire)
	{
		if (turn == 1)
		{
			EconomyJobTests.SuperColonize(empire);
		}
		else if (turn >= 2)
		{
			ColonizedStarSystem homeSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
			ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(homeSystem);
			if (turn == 2)
			{
				// Only planets not yet colonized are queued, each with the colonization
				// constructible that the planet gives this empire.
				foreach (Planet planet in homeSystem.Node.Planets.FindAll(planet => !planet.IsColonized))
				{
					EconomyJobTests.PostAsThePlayer(new OrderQueuePlanetColonizationConstruction(empire.Index, homeSystem.GUID, planet.GetColonizationConstructible(empire, null).Name, planet.GUID));
				}
			}
			else if (queue.PendingConstructions.Count > 0)
			{
				// From turn 3 on, one pending construction is bought out per turn until the queue
				// is empty.
				EconomyJobTests.PostAsThePlayer(new OrderBuyoutConstruction(empire.Index, homeSystem.GUID, queue.PendingConstructions[0].GUID, "EmpireMoney", false));
			}
		}
	}
}
