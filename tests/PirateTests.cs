using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

[Collection("Start")]
public class PirateTests
{
	// Their countdown of three turns ends twice in eight turn ends: first a lair faces each major empire, off its start,
	// then each lair launches a fleet; their power grows by five points a turn.
	[Fact]
	public void ThePiratesGainPowerSpawnALairByEachMajorEmpireAndThenItsFleets()
	{
		PirateTests.Start(7);
		Game game = (Game)Services.GetService<IGameService>().Game;
		IPiratesManagementService pirates = Services.GetService<IPiratesManagementService>();
		Assert.Equal(game.MajorEmpiresCount, pirates.Lairs.Count);
		Assert.All(pirates.Lairs, lair => Assert.IsType<MajorEmpire>(game.Empires[lair.TargetEmpireIndex]));
		Assert.All(pirates.Lairs, lair => Assert.DoesNotContain(lair.NodePosition, game.Galaxy.StartingPositions));
		Assert.Equal(pirates.Lairs.Count, pirates.PirateEmpire.GetAgency<DepartmentOfDefense>().Fleets.Count);
		Assert.Equal(5f * (game.Turn + 1), pirates.PowerPointsStock);
		Assert.Equal(2, pirates.PowerLevel.PowerLevel);
		Assert.Equal(pirates.PowerLevel.MinimumPowerPointsStock, pirates.GetNextPowerPointsThreshold());
	}

	// Each turn end moves a minor empire's relation with every major empire by its trend.
	[Fact]
	public void AMinorEmpiresRelationWithAMajorMovesByItsTrendEachTurn()
	{
		PirateTests.Start(3);
		Game game = (Game)Services.GetService<IGameService>().Game;
		foreach (MinorEmpire minorEmpire in game.EnumerableMinorEmpires)
		{
			DepartmentOfForeignAffairs foreignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
			Assert.Equal(1f * (game.Turn + 1), foreignAffairs.GetMinorRelationPoints(game.Empires[0]));
			Assert.Equal(1f, foreignAffairs.GetMinorRelationTrend(game.Empires[1]));
		}
	}

	// A major meets the minor its vision reaches; praise from the minor diplomacy window toward it
	// (the order its button posts) is accepted and raises the relation over the next turn, toward a minor not met it is refused.
	[Fact]
	public void PraiseFromTheMinorDiplomacyWindowChangesTheRelationOfAMetMinorOnly()
	{
		Dictionary<MinorEmpire, Ticket> tickets = new Dictionary<MinorEmpire, Ticket>();
		HackingJobTests.Play(4, false, turn =>
		{
			Game game = (Game)Game.GetGame();
			Empire empire = game.Empires[0];
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
				// The major's vision reaches the last minor's home system (where the galaxy puts it depends on the tests run before).
				StarSystemNode home = game.EnumerableMinorEmpires.Last().GetAgency<DepartmentOfTheInterior>().HomeSystem.Node;
				home.SetPlanetsVisibility(true, empire);
				home.Visibility.SetLayer(empire, EntityVisibility.Layer.Visible);
			}
			else if (turn == 2)
			{
				EmpireDiplomaticActionDefinition praise = (EmpireDiplomaticActionDefinition)EntityActionDefinition.GetEntityActionDefinition("PraiseMinorEmpireAction");
				foreach (MinorEmpire minor in game.EnumerableMinorEmpires)
				{
					tickets[minor] = HackingJobTests.Post(new OrderEntityAction(empire.Index, praise, empire, praise.BuildEntityActionContext(empire, new object[] { minor })));
				}
			}
		});
		Game finished = (Game)Game.GetGame();
		Assert.Contains(finished.EnumerableMinorEmpires, minor => DepartmentOfForeignAffairs.HasDiplomaticAbility(finished.Empires[0], minor, DiplomaticAbilityDefinition.Names.IsKnown));
		Assert.Contains(finished.EnumerableMinorEmpires, minor => !DepartmentOfForeignAffairs.HasDiplomaticAbility(finished.Empires[0], minor, DiplomaticAbilityDefinition.Names.IsKnown));
		foreach (MinorEmpire minor in finished.EnumerableMinorEmpires)
		{
			bool known = DepartmentOfForeignAffairs.HasDiplomaticAbility(finished.Empires[0], minor, DiplomaticAbilityDefinition.Names.IsKnown);
			DepartmentOfForeignAffairs foreignAffairs = minor.GetAgency<DepartmentOfForeignAffairs>();
			Assert.Equal(known, tickets[minor].PostOrderResponse == PostOrderResponse.Processed);
			Assert.Equal(known, foreignAffairs.GetMinorRelationPoints(finished.Empires[0]) > foreignAffairs.GetMinorRelationPoints(finished.Empires[1]));
		}
	}

	// The pirate diplomacy window lists the support the pirates are offered; the order its item posts
	// is processed: its fifty credits go from the player's empire to the pirates.
	[Fact]
	public void SupportFromThePirateDiplomacyWindowMovesTheEmpiresMoneyToThePirates()
	{
		Ticket ticket = null;
		float[] before = new float[3];
		float[] after = new float[3];
		HackingJobTests.Play(3, false, turn =>
		{
			Game game = (Game)Game.GetGame();
			Empire empire = game.Empires[0];
			if (turn == 1)
			{
				PirateDiplomacyModalWindow window = Gui.GuiService.GetWindow<PirateDiplomacyModalWindow>(true);
				window.Bind(Services.GetService<IPiratesManagementService>().PirateEmpire);
				PirateDiplomacyActionItem item = window.ActionsTable.GetChildren<PirateDiplomacyActionItem>().Single(candidate => candidate.EntityActionDefinitionName == TransferResourcesPirateDiplomaticAction.SupportActionDefinitionReference);
				PirateDiplomaticActionDefinition support = item.PirateDiplomaticActionDefinition;
				before[0] = empire.GetPropertyValue("EmpireMoney");
				before[1] = game.Empires[1].GetPropertyValue("EmpireMoney");
				before[2] = window.PirateEmpire.GetPropertyValue("EmpireMoney") + window.PirateEmpire.GetPropertyValue("NetEmpireMoney");
				ticket = HackingJobTests.Post(new OrderEntityAction(empire.Index, support, empire, support.BuildEntityActionContext(empire, new object[] { window.PirateEmpire })));
			}
			else if (turn == 2)
			{
				after[0] = empire.GetPropertyValue("EmpireMoney");
				after[1] = game.Empires[1].GetPropertyValue("EmpireMoney");
				after[2] = Services.GetService<IPiratesManagementService>().PirateEmpire.GetPropertyValue("EmpireMoney");
			}
		});
		Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
		// The other major empire earned what the player did, less the support; the pirates earned their income and the support.
		Assert.Equal(after[1] - before[1] - 50f, after[0] - before[0]);
		Assert.Equal(50f, after[2] - before[2]);
	}

	// A pirate mark, as the mark cursor posts it on a minor empire's home system, costs the player a
	// hundred credits and sends a pirate fleet against that system; a second mark is refused while it runs.
	[Fact]
	public void APirateMarkOnAForeignSystemSendsAPirateFleetAgainstIt()
	{
		bool offered = false;
		bool offeredAgain = true;
		float[] money = new float[2];
		List<Fleet> attackers = new List<Fleet>();
		MinorEmpire target = null;
		string log = HackingJobTests.Play(4, false, turn =>
		{
			Game game = (Game)Game.GetGame();
			Empire empire = game.Empires[0];
			EntityActionDefinition mark = EntityActionDefinition.GetEntityActionDefinition(AttackSystemPirateDiplomaticAction.ActionDefinitionReference);
			target = game.EnumerableMinorEmpires.First();
			StarSystemNode node = target.GetAgency<DepartmentOfTheInterior>().HomeSystem.Node;
			EntityActionContext context = mark.BuildEntityActionContext(empire, new object[] { node });
			if (turn == 1)
			{
				offered = mark.CanBeExecuted(empire, context, null, null);
				money[0] = empire.GetPropertyValue("EmpireMoney");
				HackingJobTests.Post(new OrderEntityAction(empire.Index, mark, empire, context));
			}
			else if (turn == 3)
			{
				offeredAgain = mark.CanBeExecuted(empire, mark.BuildEntityActionContext(empire, new object[] { game.EnumerableMinorEmpires.Last().GetAgency<DepartmentOfTheInterior>().HomeSystem.Node }), null, null);
				money[1] = empire.GetPropertyValue("EmpireMoney");
				attackers.AddRange(Services.GetService<IPiratesManagementService>().GetFleetsForAttack(target, node));
			}
		});

		Assert.True(offered, log);
		Assert.False(offeredAgain);
		Assert.Equal(100f, money[0] - money[1]);
		Assert.NotEmpty(attackers);
		Assert.All(attackers, fleet => Assert.Same(Services.GetService<IPiratesManagementService>().PirateEmpire, fleet.Empire));
	}

	// The mark item of the game overlay's pirate mark panel turns the cursor into the mark cursor,
	// and a click with it on a minor empire's home system places the mark there for a hundred credits.
	[Fact]
	public void ThePirateMarkIsPlacedThroughItsCursorFromThePanel()
	{
		Type cursorAfterPanelClick = null;
		float[] money = new float[2];
		StarSystemNode node = null;
		string log = HackingJobTests.Play(3, false, turn =>
		{
			Game game = (Game)Game.GetGame();
			Empire empire = game.Empires[0];
			if (turn == 1 || turn == 2)
			{
				money[turn - 1] = empire.GetPropertyValue("EmpireMoney");
			}
			if (turn == 1)
			{
				node = game.EnumerableMinorEmpires.First().GetAgency<DepartmentOfTheInterior>().HomeSystem.Node;
				cursorAfterPanelClick = PirateTests.PlaceTheMarkFromThePanel(node);
			}
		});

		Assert.Equal(typeof(PirateMarkCursor), cursorAfterPanelClick);
		Empire player = ((Game)Game.GetGame()).Empires[0];
		AttackSystemPirateDiplomaticAction mark = Services.GetService<IPiratesManagementService>().GetActivePirateMark(player.Index);
		Assert.True(mark != null, log);
		Assert.Same(node, ((EntityActionContext_StarSystemNode)mark.Context).StarSystemNode);
		Assert.Equal(100f, money[0] - money[1]);
	}

	// A mark placed from the panel runs its turns, then its report pops up for the player: the mark ended.
	[Fact]
	public void APirateMarkPlacedFromThePanelEndsWithItsReport()
	{
		string cause = null;
		string log = HackingJobTests.Play(7, false, turn =>
		{
			if (turn == 1)
			{
				PirateTests.PlaceTheMarkFromThePanel(((Game)Game.GetGame()).EnumerableMinorEmpires.First().GetAgency<DepartmentOfTheInterior>().HomeSystem.Node);
			}
			PirateMissionReportNotificationWindow window = Gui.GuiService.GetWindow<PirateMissionReportNotificationWindow>(false);
			if (window != null && window.Shown)
			{
				cause = window.CauseLabel.Text;
			}
		});

		Assert.True(cause == "%NotificationPirateMissionReportCauseEndedTitle", log);
	}

	// The player's scouts at a marked system attack the mark's pirate fleet: the report of the ended mark counts
	// the player's ships the pirates destroyed and damaged there.
	[Fact]
	public void APirateMarksReportCountsTheShipsItsFleetsDestroyedAndDamagedAtTheTarget()
	{
		Fleet scouts = null;
		NotificationPirateMissionReport report = null;
		string log = EconomyJobTests.Play(8, (turn, empire) =>
		{
			StarSystemNode node = ((Game)Game.GetGame()).EnumerableMinorEmpires.First().GetAgency<DepartmentOfTheInterior>().HomeSystem.Node;
			if (turn == 1)
			{
				PirateTests.PlaceTheMarkFromThePanel(node);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, node.NodePosition, new Dictionary<Cyrotor.StaticString, int> { { "ShipDesignScout", 3 } }));
				BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 3)
			{
				scouts = empire.GetAgency<DepartmentOfDefense>().Fleets.Last();
				BattleTests.Press<FleetActionButtonAttack>(scouts);
			}
			PirateMissionReportNotificationWindow window = Gui.GuiService.GetWindow<PirateMissionReportNotificationWindow>(false);
			if (window != null && window.Shown)
			{
				report = (NotificationPirateMissionReport)Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationPirateMissionReport);
			}
		});

		Assert.True(report != null, log);
		Assert.Equal(3 - scouts.Ships.Count, report.DestroyedShipsCount);
		Assert.Equal(scouts.Ships.Count(ship => ship.GetPropertyValue(SimulationProperties.Ship.Health) < ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth)), report.DamagedShipsCount);
		Assert.True(report.DestroyedShipsCount + report.DamagedShipsCount > 0, log);
	}

	// The mark item of the game overlay's pirate mark panel gives the mark cursor (returned), and a left click with it on the system places the mark.
	private static Type PlaceTheMarkFromThePanel(StarSystemNode node)
	{
		Cyrotor.Unity.View.ICursorService cursors = Services.GetService<Cyrotor.Unity.View.ICursorService>();
		Gui.GuiService.GetWindow<GameOverlayWindow>(true).PirateMarkPanel.SendMessage("OnClickPirateMarkCb");
		Type cursorAfterPanelClick = cursors.CurrentCursor.GetType();
		// The galaxy view, an engine scene, shows the system with a star system object and its cursor target.
		UnityEngine.GameObject systemObject = new UnityEngine.GameObject("GalaxyStarSystem");
		typeof(GalaxyNode).GetProperty("Node").SetValue(systemObject.AddComponent<GalaxyStarSystem>(), node);
		GalaxyStarSystemCursorTarget target = systemObject.AddComponent<GalaxyStarSystemCursorTarget>();
		typeof(GalaxyStarSystemCursorTarget).GetField("selectorGameObject", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, new UnityEngine.GameObject("Selector"));
		Cyrotor.Unity.Gui.GuiPrefab.Awake(target);
		// The left click on the system, as the engine hands it to the cursor.
		MethodInfo click = typeof(EntityActionCursor).GetMethod("OnCursorClick", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Cyrotor.Unity.View.MouseButton), typeof(Cyrotor.Unity.View.CursorTarget[]) }, null);
		click.Invoke(cursors.CurrentCursor, new object[] { Cyrotor.Unity.View.MouseButton.Left, new Cyrotor.Unity.View.CursorTarget[] { target } });
		return cursorAfterPanelClick;
	}

	private static string Start(int turns)
	{
		int exitCode;
		string log = StartTests.Run(out exitCode, "-empires", "2", "-turns", turns.ToString(), "-frames", "5000");
		Assert.True(exitCode == 0, log);
		return log;
	}
}
