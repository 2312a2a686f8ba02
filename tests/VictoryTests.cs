using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

[Collection("Databases")]
public class VictoryTests
{
	[Fact]
	public void AnEmpireMeetingAConditionWinsItAtTheEndingCheckAndAConditionNotMetGivesNoVictory()
	{
		GameEntityRepositoryService repository = new GameEntityRepositoryService();
		Services.AddService<IGameEntityRepositoryService>(repository);
		Database<VictoryConditionDefinition> database = Databases.GetOrCreateDatabase<VictoryConditionDefinition>();
		// A game launched by another test leaves the data's victory conditions there.
		database.Clear();
		database.LoadXml(new StringReader("<Datatable><VictoryConditionDefinition Name=\"VictoryEarly\"><InterpreterPrerequisite>Turn &gt;= 2</InterpreterPrerequisite></VictoryConditionDefinition><VictoryConditionDefinition Name=\"VictoryLate\"><InterpreterPrerequisite>Turn &gt;= 5</InterpreterPrerequisite></VictoryConditionDefinition></Datatable>"));
		// The start loads the victory conditions of its data only into an empty database.
		try
		{
			Game game = new Game();
			MajorEmpire winner = new MajorEmpire(repository.GenerateGUID(), "Empire0", new MajorFaction { Name = "Faction" }, 0);
			game.AddEmpire(winner);
			MajorEmpire eliminated = new MajorEmpire(repository.GenerateGUID(), "Empire1", new MajorFaction { Name = "Faction" }, 1);
			eliminated.HasBeenEliminated = true;
			game.AddEmpire(eliminated);
			VictoryManager victoryManager = new UnityEngine.GameObject("Victory").AddComponent<VictoryManager>();
			IEnumerator loading = victoryManager.LoadGame(game);
			while (loading.MoveNext())
			{
			}
			List<VictoryConditionRaisedEventArgs> raised = new List<VictoryConditionRaisedEventArgs>();
			victoryManager.VictoryConditionRaised += (sender, e) => raised.Add(e);

			Dictionary<string, List<int>> victorious = new Dictionary<string, List<int>>();
			victoryManager.ServerCheckForVictoryConditions(null, 3, victorious);

			Assert.Equal(new[] { 0 }, Assert.Single(victorious, pair => pair.Key == "VictoryEarly").Value);
			Assert.DoesNotContain("VictoryLate", victorious.Keys);
			Assert.Same(winner, Assert.Single(raised).Empire);
			winner.AchieveVictory("VictoryEarly");
			victorious.Clear();
			victoryManager.ServerCheckForVictoryConditions(null, 4, victorious);
			Assert.Empty(victorious);
		}
		finally
		{
			database.Clear();
		}
	}

	// As a turn begins the empire whose progress toward a victory reaches three quarters of it is
	// told once; an empire short of it is not.
	[Fact]
	public void AnEmpireNearingAVictoryRaisesTheVictoryImminentEventOnce()
	{
		GameEntityRepositoryService repository = new GameEntityRepositoryService();
		Services.AddService<IGameEntityRepositoryService>(repository);
		EventService eventService = new EventService();
		Services.AddService<IEventService>(eventService);
		Database<VictoryConditionDefinition> database = Databases.GetOrCreateDatabase<VictoryConditionDefinition>();
		database.Clear();
		database.LoadXml(new StringReader("<Datatable><VictoryConditionDefinition Name=\"VictoryBuilt\"><InterpreterPrerequisite>$(Built) &gt;= 4</InterpreterPrerequisite><Progress>$(Built) / 4</Progress></VictoryConditionDefinition></Datatable>"));
		try
		{
			Game game = new Game();
			MajorEmpire nearing = new MajorEmpire(repository.GenerateGUID(), "Empire0", new MajorFaction { Name = "Faction" }, 0);
			game.AddEmpire(nearing);
			MajorEmpire behind = new MajorEmpire(repository.GenerateGUID(), "Empire1", new MajorFaction { Name = "Faction" }, 1);
			game.AddEmpire(behind);
			VictoryManager victoryManager = new UnityEngine.GameObject("Victory").AddComponent<VictoryManager>();
			Steps.Run(victoryManager.LoadGame(game));
			List<EventEmpireVictoryImminent> raised = new List<EventEmpireVictoryImminent>();
			eventService.EventRaised += (sender, e) =>
			{
				if (e.RaisedEvent is EventEmpireVictoryImminent)
				{
					raised.Add((EventEmpireVictoryImminent)e.RaisedEvent);
				}
			};
			nearing.SimulationObject.SetPropertyBaseValue("Built", 2f);
			behind.SimulationObject.SetPropertyBaseValue("Built", 1f);
			victoryManager.ClientBeginTurn();
			Assert.Empty(raised);

			nearing.SimulationObject.SetPropertyBaseValue("Built", 3f);
			victoryManager.ClientBeginTurn();
			victoryManager.ClientBeginTurn();

			EventEmpireVictoryImminent imminent = Assert.Single(raised);
			Assert.Same(nearing, imminent.Empire);
			Assert.Equal("VictoryBuilt", imminent.VictoryType.ToString());
			Assert.Equal(0.75f, imminent.VictoryCondition.Progress);
		}
		finally
		{
			database.Clear();
			Services.RemoveService<IEventService>();
		}
	}

	// A player that settles its home system and colonizes its other planets is far from the score
	// victory (most of the galaxy): it has not won and plays on.
	[Fact]
	public void AnEmpireHoldingItsWholeHomeSystemHasNotWonAndPlaysOn()
	{
		float score = 0f;
		bool won = false;
		string text = EconomyJobTests.Play(8, (turn, empire) =>
		{
			score = empire.GetPropertyValue("EmpireGlobalScore");
			won |= ((MajorEmpire)empire).HasAchievedAnyVictory();
			EndOfGameTests.Colonize(turn, empire);
		});

		Assert.True(score >= 30f, text);
		Assert.False(won);
		Assert.Contains("[server] turn 7: GameServerState_Turn_Ended", text);
	}

	// Each turn begun is recorded for the statistics: a snapshot a turn with each major empire's score.
	[Fact]
	public void EachTurnBegunRecordsTheEmpiresScoresForTheStatistics()
	{
		List<string> recorded = new List<string>();
		string text = EconomyJobTests.Play(4, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 3)
			{
				Snapshot gameSnapshot = Services.GetService<IGameStatisticsManagementService>().Snapshot;
				for (int past = 1; past <= turn; past++)
				{
					Snapshot turnSnapshot;
					Snapshot empireSnapshot;
					float score;
					if (gameSnapshot.TryGetSnapshot("Turn" + past, out turnSnapshot) && turnSnapshot.TryGetSnapshot(empire.Name, out empireSnapshot) && empireSnapshot.TryRead("VictoryScore", out score))
					{
						recorded.Add(past + ":" + score);
					}
				}
			}
		});

		Assert.True(new[] { "1:0", "2:10", "3:10" }.SequenceEqual(recorded), text + string.Join(",", recorded));
	}

	// On the notification of its empire's elimination the player presses the score screen button:
	// the victory screen shows the game's summary with its scores.
	[Fact]
	public void TheEliminatedPlayersScoreScreenButtonOpensTheVictoryScreen()
	{
		VictoryScreen screen = null;
		bool scoresShown = false;
		string text = EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 1)
			{
				Services.GetService<IEventService>().Notify(new EventEmpireEliminated(empire));
			}
			else if (turn == 2 && screen == null)
			{
				GuiNotificationManager notifications = (GuiNotificationManager)Gui.GuiNotificationService;
				notifications.ShowGuiNotification(notifications.GetNotification<NotificationEmpireEliminated>());
				EmpireEliminatedNotificationWindow window = Gui.GuiService.GetWindow<EmpireEliminatedNotificationWindow>(false);
				window.ScoreScreenButton.GetComponent<AgeControlButton>().Activate();
				screen = Gui.GuiService.GetWindow<VictoryScreen>(false);
				scoresShown = screen.Visible && screen.ScoresPanel.AgeTransform.Visible;
				// The game has ended for the player, who leaves.
				Cyrotor.Unity.Framework.Application.Quit();
			}
		});

		Assert.True(scoresShown, text);
		Assert.True(screen.EndGameSummary.GameInProgress);
		Assert.Equal(screen.EndGameSummary.PlayerEmpire.Name, screen.ScoresPanel.EmpireRadioGroup.TogglesTable.GetChildren<VictoryScreenEmpireToggle>(true)[0].Empire.Name);
	}

	// A player eliminated on the first turn opens the score screen from the notification at once:
	// with a single turn played the screen shows its scores and says there is not enough data to graph.
	[Fact]
	public void TheScoreScreenOpenedOnTheFirstTurnShowsThereIsNotEnoughData()
	{
		VictoryScreen screen = null;
		bool scoresShown = false;
		string text = EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 1 && screen == null)
			{
				Services.GetService<IEventService>().Notify(new EventEmpireEliminated(empire));
				GuiNotificationManager notifications = (GuiNotificationManager)Gui.GuiNotificationService;
				notifications.ShowGuiNotification(notifications.GetNotification<NotificationEmpireEliminated>());
				EmpireEliminatedNotificationWindow window = Gui.GuiService.GetWindow<EmpireEliminatedNotificationWindow>(false);
				window.ScoreScreenButton.GetComponent<AgeControlButton>().Activate();
				screen = Gui.GuiService.GetWindow<VictoryScreen>(false);
				scoresShown = screen.Visible && screen.ScoresPanel.AgeTransform.Visible;
				Cyrotor.Unity.Framework.Application.Quit();
			}
		});

		Assert.True(scoresShown, text);
		Assert.Equal(1, screen.EndGameSummary.TurnNb);
		Assert.True(screen.ScoresPanel.Graphs.NotEnoughDataLabel.Visible);
		Assert.Equal(screen.EndGameSummary.PlayerEmpire.Name, screen.ScoresPanel.EmpireRadioGroup.TogglesTable.GetChildren<VictoryScreenEmpireToggle>(true)[0].Empire.Name);
	}
}
