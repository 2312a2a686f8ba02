using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// How a war ends for an empire: a forced truce refused, or the empire eliminated.
[Collection("Start")]
public class WarEndTests
{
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
			if (turn == 1)
			{
				// They have not settled: their mothership's fleet is all they hold.
				attacked = them.GetAgency<DepartmentOfDefense>().Fleets[0];
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				player.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				player.PostOrder(new OrderChangeDiplomaticRelationState(0, 1, DiplomaticRelationState.Names.Major.War, true));
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 3);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, attacked.NodePosition, designs));
				BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 2)
			{
				Fleet attacking = us.GetAgency<DepartmentOfDefense>().Fleets[1];
				EntityActionDefinition attack = EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference);
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(0, attack, attacking, attack.BuildEntityActionContext(attacking, attacked)));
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
