using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// How a war ends for an empire: a forced truce refused, or the empire eliminated.
[Collection("Start")]
public class WarEndTests
{
	// At war, the player's invasion of the other empire's home has given the sides unequal war
	// exhaust, and the other empire forces a truce on the player (the AI's move), twice. The player
	// refuses the first on its notification's window and leaves the second unanswered, refused for it
	// once its deadline is past: each refusal costs the player its empire points and the war goes on.
	[Fact]
	public void AForcedTruceLeftUnansweredOrRefusedByItsTargetCostsTheTargetItsRefusalAndTheWarGoesOn()
	{
		List<string> steps = new List<string>();
		Dictionary<int, float> points = new Dictionary<int, float>();
		string log = EconomyJobTests.Play(9, (turn, us) =>
		{
			Game game = (Game)Services.GetService<IGameService>().Game;
			Empire them = game.Empires[1];
			points[turn] = us.GetPropertyValue("EmpireEmpirePointStock");
			WarInstance war;
			Services.GetService<IDiplomaticWarRepositoryService>().TryGetWarInstanceOpposingEmpires(us, them, out war);
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(us);
				EconomyJobTests.SuperColonize(them);
			}
			else if (turn == 1)
			{
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				player.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignTroopship"), 4);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, them.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems[0].NodePosition, designs));
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += BattleTests.ChooseAsThePlayer;
			}
			else if (turn == 2)
			{
				// The troopships have met the other empire.
				BattleTests.DeclareWar(them);
			}
			else if (turn == 3)
			{
				DepartmentOfDefense defense = us.GetAgency<DepartmentOfDefense>();
				BattleTests.Press<FleetActionButtonGroundBattle>(defense.Fleets[defense.Fleets.Count - 1]);
			}
			else if (turn == 4 || turn == 6)
			{
				// The other empire forces a truce, which is the AI's move.
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised -= BattleTests.ChooseAsThePlayer;
				steps.Add(turn + ":" + (war.ForceTruce == null ? "none" : war.ForceTruce.CurrentState.ToString()) + ":" + (war.GetWarGroup(us.Index).WarExhaust != war.GetWarGroup(them.Index).WarExhaust));
				OrderProposeForceTruce order = new OrderProposeForceTruce(them.Index);
				order.WarInstanteGUID = war.GUID;
				order.EmpireIndexWhichInitiates = them.Index;
				order.EmpireIndexWhichReceives = us.Index;
				HackingJobTests.Post(order);
			}
			else if (turn == 5)
			{
				// The player refuses it on its notification's window.
				GuiNotificationManager notifications = (GuiNotificationManager)Gui.GuiNotificationService;
				notifications.ShowGuiNotification(notifications.GetNotification<NotificationForceTruceProposed>());
				ForceTruceProposedNotificationWindow window = Gui.GuiService.GetWindow<ForceTruceProposedNotificationWindow>(false);
				steps.Add(turn + ":" + war.ForceTruce.CurrentState + ":" + window.RefuseButton.Enable);
				window.SendMessage("OnRefuseCb");
			}
			else if (turn >= 7)
			{
				// The second is left unanswered: refused for the player as the turn after its deadline begins.
				steps.Add(turn + ":" + (war.ForceTruce == null ? "none" : war.ForceTruce.CurrentState.ToString()));
			}
			if (turn >= 4)
			{
				steps.Add(turn + ":" + us.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(them).State.Name);
			}
		});

		string atWar = DiplomaticRelationState.Names.Major.War.ToString();
		Assert.Equal(new string[] { "4:none:True", "4:" + atWar, "5:Proposed:True", "5:" + atWar, "6:none:True", "6:" + atWar, "7:Proposed", "7:" + atWar, "8:Finished", "8:" + atWar }, steps.ToArray());
		// Each refusal took its cost from the turn's income of empire points.
		float income = points[5] - points[4];
		Assert.Equal(income - 20f, points[6] - points[5]);
		Assert.Equal(income, points[7] - points[6]);
		Assert.Equal(income - 20f, points[8] - points[7]);
		Assert.DoesNotContain("GetForceTruceRefusalCost", log);
	}

	[Fact]
	public void AnEmpireThatLosesItsLastFleetWithNoSystemIsEliminatedAtTheTurnsEndAndThePlayerSeesItAndPlaysOn()
	{
		Empire them = null;
		Fleet attacked = null;
		string shown = null;
		int lastTurn = 0;
		string log = EconomyJobTests.Play(5, (turn, us) =>
		{
			them = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			lastTurn = turn;
			if (turn == 0)
			{
				// They have not settled: their mothership's fleet is all they hold.
				attacked = them.GetAgency<DepartmentOfDefense>().Fleets[0];
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 3);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, attacked.NodePosition, designs));
			}
			else if (turn == 1)
			{
				// The scouts have met the other empire.
				Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				BattleTests.DeclareWar(them);
				BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 2)
			{
				Fleet attacking = us.GetAgency<DepartmentOfDefense>().Fleets[1];
				BattleTests.Press<FleetActionButtonAttack>(attacking);
			}
			else if (turn == 3)
			{
				Assert.True(them.HasBeenEliminated);
				GuiNotificationManager notifications = (GuiNotificationManager)Gui.GuiNotificationService;
				notifications.ShowGuiNotification(notifications.GetNotification<NotificationEmpireEliminated>());
				EmpireEliminatedNotificationWindow window = Gui.GuiService.GetWindow<EmpireEliminatedNotificationWindow>(false);
				shown = window.NotificationEmpireEliminated.EliminatedEmpire.Name + ":" + window.NotificationEmpireEliminated.GetDescription();
				Gui.GuiService.HideWindow(window);
			}
		});

		Assert.Empty(attacked.Ships);
		Assert.True(them.HasBeenEliminated, log);
		Assert.False(them.MarkedForElimination);
		Assert.StartsWith(them.Name + ":%NotificationEmpireEliminatedDescription", shown);
		Assert.Equal(4, lastTurn);
	}
}
