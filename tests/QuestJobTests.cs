using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Xunit;

// The game's own quests (player/Data/Quests.xml), played from the start: the player posts at the
// turns' main phase what the screens post.
[Collection("Start")]
public class QuestJobTests
{
	[Fact]
	public void ABeginTurnQuestOfTwoStepsCompletesWithItsRewardAndItsRewardFailsAnotherQuest()
	{
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		actions[1] = () => Harness.Post(new OrderRecruitHero(0, "HeroPilotAurora", 0));
		actions[2] = () => Harness.Post(new OrderAssignHero(0, Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0], Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().Fleets[0]));
		actions[3] = () => Harness.Post(new OrderActivateLaw(0, "LawFreeTrade"));
		List<GuiNotification> notifications = null;
		actions[4] = () => notifications = new List<GuiNotification>(Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications());
		string log = Harness.Run(actions, 5);
		Quest fleetCommand = null;
		Quest modestTreasury = null;
		int modestTreasuries = 0;
		foreach (Quest quest in Services.GetService<IQuestRepositoryService>().AsEnumerable(0))
		{
			if (quest.QuestDefinition.Name == "QuestFleetCommand" && fleetCommand == null)
			{
				fleetCommand = quest;
			}
			if (quest.QuestDefinition.Name == "QuestModestTreasury")
			{
				modestTreasury = modestTreasury ?? quest;
				modestTreasuries++;
			}
		}
		Assert.True(fleetCommand != null && modestTreasury != null, log);
		Assert.Equal(QuestState.Completed, fleetCommand.State);
		Assert.Equal(QuestState.Completed, fleetCommand.GetStepByName("AssignHero").State);
		Assert.Equal(QuestState.Completed, fleetCommand.GetStepByName("ActivateLaw").State);
		// 200, less the law's 20, and the droplist's 100: over the other quest's ceiling of 250.
		Assert.Equal(280f, Gui.PlayerEmpire.GetPropertyValue("EmpireMoney"));
		Assert.Equal(QuestState.Failed, modestTreasury.State);
		// The player is told of the failed quest, which the following turns don't begin again.
		Assert.True(notifications.Exists(notification => notification is NotificationQuestCompleted && ((NotificationQuestCompleted)notification).Quest == modestTreasury), string.Join(", ", notifications));
		Assert.Equal(1, modestTreasuries);
	}

	[Fact]
	public void AQuestStartsAMinigameThatEndsWhenItsTeamsHeroFleetHoldsTheObjective()
	{
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		actions[1] = () => Harness.Post(new OrderRecruitHero(0, "HeroPilotAurora", 0));
		actions[2] = () => Harness.Post(new OrderAssignHero(0, Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0], Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().Fleets[0]));
		Minigame minigame = null;
		actions[3] = () => minigame = Services.GetService<IMinigamesManagementService>().ActiveMinigames.Find(candidate => candidate.GetTeam("MetaplotTeamA").Empires.Contains(Gui.PlayerEmpire));
		string secured = null;
		actions[4] = () =>
		{
			GuiNotification notification = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationMinigameObjectiveSecured);
			Gui.GuiNotificationService.ToggleGuiNotification(notification, false);
			secured = notification.NotificationWindow.Visible ? notification.GetTitle() : null;
		};
		string log = Harness.Run(actions, 6);
		Assert.True(minigame != null, log);
		// The player's notification opens on the minigame and the team that secured its objective.
		Assert.Equal("%NotificationMinigameObjectiveSecuredMinigameHoldTheHillMetaplotTeamATitle", secured);
		// The hero's fleet scores 50 a turn on the objective: won at the second turn's end.
		Assert.True(minigame.IsFinished);
		Assert.Equal(1, minigame.GetTeam("MetaplotTeamA").Score);
		Assert.Equal("MetaplotTeamA", minigame.Objectives[0].Winner.ToString());
		Quest holdTheHill = null;
		foreach (Quest quest in Services.GetService<IQuestRepositoryService>().AsEnumerable(0))
		{
			if (quest.QuestDefinition.Name == "QuestHoldTheHill" && holdTheHill == null)
			{
				holdTheHill = quest;
			}
		}
		Assert.Equal(QuestState.Completed, holdTheHill.State);
	}

	internal static class Harness
	{
		public static void Post(Cyrotor.Unity.Game.Orders.Order order)
		{
			Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(order);
		}

		// Runs the game's start for the turns, with the further arguments; at the main phase of a turn, the turn's action runs.
		public static string Run(Dictionary<int, Action> actions, int turns, int empires = 2, params string[] arguments)
		{
			IEndTurnService endTurnService = null;
			EventHandler<GameClientStateChangeEventArgs> stateChange = (sender, e) =>
			{
				Action action;
				if (e.GameClientStateType == typeof(GameClientState_Turn_Main) && actions.TryGetValue(endTurnService.Turn, out action))
				{
					actions.Remove(endTurnService.Turn);
					action();
				}
			};
			EventHandler<ServiceAddedEventArgs> serviceAdded = (sender, e) =>
			{
				if (e.Service is IEndTurnService)
				{
					endTurnService = (IEndTurnService)e.Service;
					endTurnService.GameClientStateChange += stateChange;
				}
			};
			// Other tests' droplists in the database would keep the game from loading its own.
			Databases.GetOrCreateDatabase<Droplist>().LoadXmlFile(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "Droplists.xml"));
			TextWriter output = Console.Out;
			StringWriter log = new StringWriter();
			try
			{
				Services.ServiceAdded += serviceAdded;
				Console.SetOut(log);
				Program.Main(new string[] { "-empires", empires.ToString(), "-turns", turns.ToString(), "-frames", "8000" }.Concat(arguments).ToArray());
			}
			finally
			{
				Console.SetOut(output);
				Services.ServiceAdded -= serviceAdded;
			}
			return log.ToString();
		}
	}
}
