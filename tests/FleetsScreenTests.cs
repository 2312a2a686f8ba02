using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Xunit;

// The fleets screen opened on a fleet clicked on the galaxy: its actions, its fleet list and ship
// items, the attack's target window and the ship designer.
[Collection("Databases")]
public class FleetsScreenTests
{
	[Fact]
	public void AnEnemyFleetIsAttackedFromTheAttackButtonAndTheLineChosenInItsTargetWindow()
	{
		List<string> lines = new List<string>();
		BattleTests.BattleSetupScreenUser user = null;
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			Game game = (Game)Services.GetService<IGameService>().Game;
			MinorEmpire minor = (MinorEmpire)game.Empires.First(each => each is MinorEmpire);
			NodePosition home = minor.GetAgency<DepartmentOfTheInterior>().HomeSystem.NodePosition;
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				// The other major has a fleet at the minor's home, where the player's scouts are; the minor gets one once at war.
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				player.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				foreach (int index in new int[] { 0, 1 })
				{
					EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(index, home, new Dictionary<StaticString, int> { { "ShipDesignScout", (index == 0) ? 3 : 1 } }));
				}

				user = BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 2)
			{
				// The scouts have met the other major and the minor: the player declares war on both.
				BattleTests.DeclareWar(game.Empires[1]);
				StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == game.Galaxy.GetGameNode(home));
				HackingJobTests.Call(label, "OnClickDiplomacyButton", (object)null);
				MinorFactionDiplomacyModalWindow window = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(false);
				window.RefreshNow();
				EmpireActionButtonMinorDiplomacy war = window.ActionsTable.GetChildren<EmpireActionButtonMinorDiplomacy>().Find(button => button.name == "DeclareWarMinorEmpireAction");
				Assert.True(war.Button.Enable);
				war.gameObject.SendMessage("OnClickCb", null);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(minor.Index, home, new Dictionary<StaticString, int> { { "ShipDesignScout", 1 } }));
			}
			else if (turn == 3)
			{
				FleetsScreen screen = FleetsScreenTests.OpenTheFleetsScreen(empire.GetAgency<DepartmentOfDefense>().Fleets.Last());
				FleetActionControl attack = FleetsScreenTests.Action<FleetActionButtonAttack>(screen);
				Assert.True(attack.GetComponent<FleetActionItem>().IsEnabled);
				attack.SendMessage("OnClickCb", null);
				TargetSelectionModalWindow window = Gui.GuiService.GetWindow<TargetSelectionModalWindow>(false);
				Assert.True(window.Shown);
				List<TargetFleetLine> targets = window.TargetFleetLinesTable.GetChildren<TargetFleetLine>(false);
				lines.AddRange(targets.Select(line => line.GuiGarrison.Empire.Name.ToString()));
				window.SendMessage("OnTargetFleetLineCb", targets.Find(line => line.GuiGarrison.Empire.Index == 1).gameObject);
				Assert.False(window.Shown);
			}
		});

		Assert.Equal(new string[] { "Empire#1", "Minor#2" }, lines.OrderBy(name => name).ToArray());
		Assert.Equal(new int[] { 0, 1 }, user.ReportedEmpires.OrderBy(index => index).ToArray());
	}

	// The attack button, shown on scouts at the player's home, wakes once an enemy fleet docks there.
	[Fact]
	public void TheAttackButtonShownOnAFleetWakesWhenAnEnemyFleetDocksAtItsOrbit()
	{
		List<bool> enabled = new List<bool>();
		string log = EconomyJobTests.Play(4, (turn, empire) =>
		{
			Empire other = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			if (turn == 0)
			{
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, other.GetAgency<DepartmentOfDefense>().Fleets[0].NodePosition, new Dictionary<StaticString, int> { { "ShipDesignScout", 1 } }));
				FleetsScreenTests.CreateFleets(empire, 1);
			}
			else if (turn == 1)
			{
				// The first scouts have met the other empire.
				Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				BattleTests.DeclareWar(other);
			}
			else if (turn == 2)
			{
				GameNode home = empire.GetAgency<DepartmentOfDefense>().Fleets[0].GetGameNode();
				Fleet scouts = empire.GetAgency<DepartmentOfDefense>().Fleets.Last(fleet => fleet.GetGameNode() == home);
				FleetActionItem attack = FleetsScreenTests.Action<FleetActionButtonAttack>(FleetsScreenTests.OpenTheFleetsScreen(scouts)).GetComponent<FleetActionItem>();
				enabled.Add(attack.IsEnabled);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(other.Index, home.NodePosition, new Dictionary<StaticString, int> { { "ShipDesignScout", 1 } }));
				Gui.GuiService.GetWindow<EndTurnWindow>(false).StartCoroutine(FleetsScreenTests.WaitForAnEnemyToDock(home, other, attack, enabled));
			}
		});

		Assert.True(enabled.Count == 2, log);
		Assert.Equal(new bool[] { false, true }, enabled.ToArray());
	}

	[Fact]
	public void TroopshipsAtWarWithAMinorInvadeItsHomeFromTheGroundBattleButton()
	{
		MinorEmpire minor = null;
		NodePosition home = default(NodePosition);
		Game game = null;
		EconomyJobTests.Play(6, (turn, empire) =>
		{
			game = (Game)Services.GetService<IGameService>().Game;
			minor = (MinorEmpire)game.Empires.First(each => each is MinorEmpire);
			home = minor.GetAgency<DepartmentOfTheInterior>().HomeSystem?.NodePosition ?? home;
			if (turn == 1)
			{
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, home, new Dictionary<StaticString, int> { { "ShipDesignTroopship", 4 } }));
			}
			else if (turn == 2)
			{
				StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == game.Galaxy.GetGameNode(home));
				HackingJobTests.Call(label, "OnClickDiplomacyButton", (object)null);
				MinorFactionDiplomacyModalWindow window = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(false);
				window.RefreshNow();
				window.ActionsTable.GetChildren<EmpireActionButtonMinorDiplomacy>().Find(button => button.name == "DeclareWarMinorEmpireAction").gameObject.SendMessage("OnClickCb", null);
			}
			else if (turn == 3)
			{
				FleetActionControl invade = FleetsScreenTests.Action<FleetActionButtonGroundBattle>(FleetsScreenTests.OpenTheFleetsScreen(empire.GetAgency<DepartmentOfDefense>().Fleets.Last()));
				Assert.True(invade.GetComponent<FleetActionItem>().IsEnabled);
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += BattleTests.ChooseAsThePlayer;
				invade.SendMessage("OnClickCb", null);
			}
			else if (turn == 5)
			{
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised -= BattleTests.ChooseAsThePlayer;
			}
		});

		Assert.Contains(game.Empires[0].GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems, system => system.NodePosition.Equals(home));
	}

	// The pirates' fleet raised by the home system's rebellion docks there at the next turn's main phase, and is attacked
	// from the attack button (the pirates' alone: no target window); the player answers the battle's setup window, and the
	// report shows its victory.
	[Fact]
	public void ARebellionsPirateFleetAtTheHomeIsAttackedFromTheAttackButtonAndItsBattleWon()
	{
		Fleet pirates = null;
		BattleTests.BattleSetupScreenUser user = null;
		FleetsScreenTests.PlayInATinyGalaxy(20, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				FleetsScreenTests.CreateFleets(empire, 3);
			}
			else if (user == null)
			{
				Fleet scouts = empire.GetAgency<DepartmentOfDefense>().Fleets.Last();
				FleetsScreen screen = FleetsScreenTests.OpenTheFleetsScreen(scouts);
				FleetActionControl attack = FleetsScreenTests.Action<FleetActionButtonAttack>(screen);
				if (!attack.GetComponent<FleetActionItem>().IsEnabled)
				{
					Gui.GuiService.HideWindow(screen);
					return;
				}
				pirates = ((Game)Services.GetService<IGameService>().Game).Empires.OfType<PirateEmpire>().Single().GetAgency<DepartmentOfDefense>().Fleets.Single(fleet => fleet.NodePosition.Equals(scouts.NodePosition));
				user = BattleTests.AnswerTheBattleSetupScreen(null);
				attack.SendMessage("OnClickCb", null);
			}
		});

		Assert.Empty(pirates.Ships);
		Assert.Equal("%EndBattleStatusMajorVictoryTitle", user.ReportWindow.BattleTitle.Text);
		Empire[] empires = ((Game)Services.GetService<IGameService>().Game).Empires;
		Assert.Equal(1f, empires[0].GetPropertyValue(SimulationProperties.Empire.EmpireBattleWonStock));
	}

	// War is declared from the minor's diplomacy window, opened from its home system's label; then troopships at the
	// player's home, moved by the fleet cursor, go through the minor's territory to its home and invade it.
	[Fact]
	public void TroopshipsSentIntoAMinorsTerritoryAfterWarWasDeclaredOnItInvadeFromTheGroundBattleButton()
	{
		GameNode home = null;
		DepartmentOfTheInterior interior = null;
		bool invaded = false;
		string log = FleetsScreenTests.PlayInATinyGalaxy(9, (turn, empire) =>
		{
			Game game = (Game)Services.GetService<IGameService>().Game;
			home = home ?? game.EnumerableMinorEmpires.First().GetAgency<DepartmentOfTheInterior>().HomeSystem.Node;
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			interior = empire.GetAgency<DepartmentOfTheInterior>();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				// A scout at the minor's home meets it; the troopships wait at the player's home.
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, home.NodePosition, new Dictionary<StaticString, int> { { "ShipDesignScout", 1 } }));
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, defense.Fleets[0].NodePosition, new Dictionary<StaticString, int> { { "ShipDesignTroopship", 4 } }));
			}
			else if (turn == 2)
			{
				StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == home);
				HackingJobTests.Call(label, "OnClickDiplomacyButton", (object)null);
				MinorFactionDiplomacyModalWindow window = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(false);
				window.RefreshNow();
				window.ActionsTable.GetChildren<EmpireActionButtonMinorDiplomacy>().Find(button => button.name == "DeclareWarMinorEmpireAction").gameObject.SendMessage("OnClickCb", null);
			}
			else if (turn == 3)
			{
				// The player drags the selected fleet's path to the minor's home with the move button.
				DiplomacyJobTests.MoveWithTheFleetCursor(defense.Fleets.Last(), home);
			}
			else if (!invaded && defense.Fleets.Last().NodePosition.Equals(home.NodePosition))
			{
				invaded = true;
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += BattleTests.ChooseAsThePlayer;
				FleetsScreenTests.Action<FleetActionButtonGroundBattle>(FleetsScreenTests.OpenTheFleetsScreen(defense.Fleets.Last())).SendMessage("OnClickCb", null);
			}
		});

		Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised -= BattleTests.ChooseAsThePlayer;
		Assert.True(invaded, log);
		Assert.True(interior.ColonizedStarSystems.Any(each => each.NodePosition.Equals(home.NodePosition)), log);
	}

	[Fact]
	public void AScoutIsSetToExploreFromItsAutoExploreToggle()
	{
		Fleet scout = null;
		List<EntityAction> actions = new List<EntityAction>();
		bool left = false;
		GameNode node = null;
		GameNode slotNode = null;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			if (turn == 1)
			{
				FleetsScreenTests.CreateFleets(empire, 1);
			}
			else if (turn == 2)
			{
				scout = empire.GetAgency<DepartmentOfDefense>().Fleets.Last();
				FleetActionControl toggle = FleetsScreenTests.Action<FleetActionToggleAutoExplore>(FleetsScreenTests.OpenTheFleetsScreen(scout));
				Assert.True(toggle.GetComponent<FleetActionItem>().IsEnabled);
				toggle.SendMessage("OnToggleCb", null);
			}
			else if (turn == 3)
			{
				actions.AddRange(empire.GetAgency<DepartmentOfLabour>().EntityActions);
				left = scout.NodePosition != empire.GetAgency<DepartmentOfDefense>().Fleets[0].NodePosition;
				// Its docking slot on the galaxy is the one of the node it reached.
				slotNode = Services.GetService<IVisibleDockingSlotRepositoryService>().GetDockingSlotWithFleet(scout).GetComponentInParent<GalaxyNode>().Node;
				node = scout.GetGameNode();
			}
		});

		Assert.Contains(actions, action => action is AutoExploreFleetAction && action.Initiator.GUID == scout.GUID);
		Assert.True(left);
		Assert.Same(node, slotNode);
	}

	// The mothership's probe launch button turns the galaxy cursor into the launch's; a click toward the
	// nearest star system the player doesn't see sends a probe that reveals it on its way.
	[Fact]
	public void AProbeLaunchedFromTheLaunchButtonRevealsTheSystemItWasAimedAt()
	{
		Empire player = null;
		GameNode target = null;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			if (turn == 1)
			{
				player = empire;
				Fleet mothership = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
				FleetActionControl launch = FleetsScreenTests.Action<FleetActionButtonInitiateLaunchProbe>(FleetsScreenTests.OpenTheFleetsScreen(mothership));
				Assert.True(launch.GetComponent<FleetActionItem>().IsEnabled);
				launch.SendMessage("OnClickCb", null);
				target = ((Game)Services.GetService<IGameService>().Game).Galaxy.GameNodes.Where(node => node.Visibility.GetLayer(empire) == EntityVisibility.Layer.Unknown).OrderBy(node => GalaxyPosition.Distance(node.GalaxyPosition, mothership.GalaxyPosition)).First();
				// The galaxy camera draws nothing: the screen is the galaxy's plane.
				Input.mousePosition = new Vector3(target.GalaxyPosition.X, target.GalaxyPosition.Y, 0f);
				HackingJobTests.Call(Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor as ProbeLaunchingCursor, "OnCursorClick", Cyrotor.Unity.View.MouseButton.Left, new Cyrotor.Unity.View.CursorTarget[0]);
			}
		});

		Assert.Equal(EntityExploration.State.Revealed, target.Exploration.GetState(player));
	}

	// The home is founded from the system screen, closed with its title's close button (SuperColonize): the
	// mothership's mining probe button then opens the system screen again.
	[Fact]
	public void AfterTheSystemScreensCloseButtonTheMiningProbeButtonOpensTheSystem()
	{
		bool enabled = false;
		StarSystemNode shown = null;
		Fleet mothership = null;
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			mothership = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				FleetActionControl mining = FleetsScreenTests.Action<FleetActionButtonLaunchMiningProbe>(FleetsScreenTests.OpenTheFleetsScreen(mothership));
				enabled = mining.GetComponent<FleetActionItem>().IsEnabled;
				mining.SendMessage("OnClickCb", null);
				StarSystemScreen screen = Gui.GuiService.GetWindow<StarSystemScreen>(false);
				shown = screen.Shown ? screen.StarSystemNode : null;
			}
		});

		Assert.True(enabled);
		Assert.True(shown != null && shown.NodePosition.Equals(mothership.NodePosition));
	}

	[Fact]
	public void ShipsDroppedOnAnotherFleetsLineJoinThatFleet()
	{
		List<Fleet> fleets = null;
		string log = EconomyJobTests.Play(4, (turn, empire) =>
		{
			if (turn == 1)
			{
				FleetsScreenTests.CreateFleets(empire, 2, 2);
			}
			else if (turn == 2)
			{
				fleets = empire.GetAgency<DepartmentOfDefense>().Fleets.Skip(1).ToList();
				FleetsScreenTests.DropShips(fleets[0], fleets[1]);
			}
		});

		Assert.True(fleets[0].IsDestroyed);
		Assert.Equal(4, fleets[1].Ships.Count);
		// The galaxy's objects, its star systems' and the emptied fleet's docking slot among them, log no fault.
		Assert.DoesNotContain("Exception", log);
		Assert.DoesNotContain("Assertion failed", log);
	}

	[Fact]
	public void ShipsDroppedOnAFleetWithoutRoomForTheirCommandPointsStayInTheirFleet()
	{
		List<Fleet> fleets = null;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			if (turn == 1)
			{
				FleetsScreenTests.CreateFleets(empire, 3, 2);
			}
			else if (turn == 2)
			{
				fleets = empire.GetAgency<DepartmentOfDefense>().Fleets.Skip(1).ToList();
				// Five ships of a command point each are more than a fleet's four.
				FleetsScreenTests.DropShips(fleets[0], fleets[1]);
			}
		});

		Assert.Equal(new int[] { 3, 2 }, fleets.Select(fleet => fleet.Ships.Count).ToArray());
	}

	[Fact]
	public void AShipItemOpensTheDesignerWhereADesignIsMadeFromItsShipUnderTheTypedName()
	{
		ShipDesign made = null;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			if (turn == 1)
			{
				FleetsScreenTests.CreateFleets(empire, 1);
			}
			else if (turn == 2)
			{
				FleetsScreen screen = FleetsScreenTests.OpenTheFleetsScreen(empire.GetAgency<DepartmentOfDefense>().Fleets.Last());
				ShipItem item = FleetsScreenTests.ShipItems(screen)[0];
				item.SendMessage("OnDoubleClickCb", item.gameObject);
				ShipDesignModalWindow designer = Gui.GuiService.GetWindow<ShipDesignModalWindow>(false);
				Assert.True(designer.Shown);
				// The name is typed in its field, with no Enter before the validate button.
				designer.NameTextField.ReplaceInputText("Settler");
				designer.ValidateButton.Activate();
			}
			else if (turn == 3)
			{
				made = empire.GetAgency<DepartmentOfDefense>().AvailableShipDesigns.Find(design => design.UserName == "Settler");
			}
		});

		Assert.Equal("ShipRoleExplorer", made.Role.Name.ToString());
		Assert.Equal("HullSmall", made.Hull.Name.ToString());
	}

	private static string PlayInATinyGalaxy(int turns, System.Action<int, Empire> act)
	{
		string galaxySize = Cyrotor.Unity.Framework.Application.Registry.GetValue(NewGameScreen.GalaxySizeRegistryPath);
		Cyrotor.Unity.Framework.Application.Registry.SetValue(NewGameScreen.GalaxySizeRegistryPath, "Tiny");
		try
		{
			return EconomyJobTests.Play(turns, act);
		}
		finally
		{
			Cyrotor.Unity.Framework.Application.Registry.Remove(NewGameScreen.GalaxySizeRegistryPath);
			if (galaxySize != null)
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue(NewGameScreen.GalaxySizeRegistryPath, galaxySize);
			}
		}
	}

	// As a click on the fleet's docking slot, which the galaxy view shows.
	internal static FleetsScreen OpenTheFleetsScreen(Fleet fleet)
	{
		DockingSlotCursorTarget slot = Services.GetService<IVisibleDockingSlotRepositoryService>().GetDockingSlotWithFleet(fleet);
		Services.GetService<Cyrotor.Unity.View.ICursorService>().Select(slot);
		FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>(false);
		Assert.True(screen.Shown);
		// A screen already shown lists the slot's fleets at the next frame's update.
		screen.RefreshNow();
		screen.FleetsManagementPanel.FleetLinesTable.GetChildren<FleetLine>(false).Find(line => line.GuiGarrison.Garrison == fleet).SendMessage("OnToggleCb", null);
		Assert.Equal(new Garrison[] { fleet }, screen.SelectedGarrisons);
		// The screen refreshes its panels at the next frame's update.
		screen.RefreshNow();
		return screen;
	}

	internal static FleetActionControl Action<T>(FleetsScreen screen) where T : FleetActionControl
	{
		return screen.FleetActionsPanel.FleetActionsTable.GetChildren<T>(true)[0];
	}

	internal static List<ShipItem> ShipItems(FleetsScreen screen)
	{
		return screen.ShipsManagementPanel.GarrisonPanelsTable.GetChildren<GarrisonPanel>(false)[0].ShipTable.GetChildren<ShipItem>(false);
	}

	// The turn waits until the enemy fleet has docked at the node; the button is then read as it shows.
	private static System.Collections.IEnumerator WaitForAnEnemyToDock(GameNode node, Empire enemy, FleetActionItem attack, List<bool> enabled)
	{
		System.Func<bool, bool> docking = silent => false;
		Services.GetService<IEndTurnService>().RegisterValidator(docking);
		while (!node.DockedEntities.Any(fleet => fleet.Empire == enemy))
		{
			yield return null;
		}
		enabled.Add(attack.IsEnabled);
		Services.GetService<IEndTurnService>().UnregisterValidator(docking);
	}

	// Fleets of scouts, of the given sizes, at the player's home.
	private static void CreateFleets(Empire empire, params int[] sizes)
	{
		foreach (int size in sizes)
		{
			EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(empire.Index, empire.GetAgency<DepartmentOfDefense>().Fleets[0].NodePosition, new Dictionary<StaticString, int> { { "ShipDesignScout", size } }));
		}
	}

	// The player drags the first fleet's selected ships and drops them on the other's line.
	private static void DropShips(Fleet from, Fleet to)
	{
		FleetsScreen screen = FleetsScreenTests.OpenTheFleetsScreen(from);
		ShipItem item = FleetsScreenTests.ShipItems(screen)[0];
		Assert.True(item.SelectionToggle.State);
		item.SendMessage("OnDragStartedCb", null);
		// Where the screen's layout puts the list and the line under the cursor.
		screen.FleetsManagementPanel.FleetLinesScrollView.AgeTransform.Width = 300f;
		screen.FleetsManagementPanel.FleetLinesScrollView.AgeTransform.Height = 200f;
		FleetLine line = screen.FleetsManagementPanel.FleetLinesTable.GetChildren<FleetLine>(false).Find(each => each.GuiGarrison.Garrison == to);
		line.AgeTransform.Y = 30f;
		line.AgeTransform.Width = 300f;
		AgeManager.Instance.AgeCursor.ScreenPoint = new Vector2(10f, 40f);
		item.SendMessage("OnDragCompletedCb", null);
	}

	// At a new game's first turn the mothership's fleet docks within the turn: the end-turn window's
	// next-idle-fleet button, pressed before that to no effect, then opens the fleets screen on it.
	[Fact]
	public void AtTheFirstTurnTheNextIdleFleetButtonOpensTheFleetsScreenOnTheMothershipsFleetOnceItHasDocked()
	{
		List<string> steps = new List<string>();
		EconomyJobTests.Play(1, (turn, empire) =>
		{
			if (turn == 0)
			{
				EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>(false);
				System.Func<bool, bool> docking = silent => false;
				Services.GetService<IEndTurnService>().RegisterValidator(docking);
				window.StartCoroutine(FleetsScreenTests.PressTheNextIdleFleetButton(window, empire.GetAgency<DepartmentOfDefense>().Fleets[0], docking, steps));
			}
		});

		Assert.Equal(new string[] { "docking, disabled, screen shown False", "docked, enabled", "screen shown True on the mothership's fleet True" }, steps);
	}

	private static System.Collections.IEnumerator PressTheNextIdleFleetButton(EndTurnWindow window, Fleet fleet, System.Func<bool, bool> docking, List<string> steps)
	{
		FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>(false);
		window.SendMessage("OnNextIdleFleetCb", null);
		steps.Add((fleet.IsDocking ? "docking" : "docked") + ", " + (window.NextIdleFleetButton.Enable ? "enabled" : "disabled") + ", screen shown " + (screen != null && screen.Shown));
		for (int frame = 0; frame < 300 && !window.NextIdleFleetButton.Enable; frame++)
		{
			yield return null;
		}
		steps.Add((fleet.IsDocking ? "docking" : "docked") + ", " + (window.NextIdleFleetButton.Enable ? "enabled" : "disabled"));
		// The user presses it once the fleet shows in its docking slot on the galaxy.
		for (int frame = 0; frame < 300 && Services.GetService<IVisibleDockingSlotRepositoryService>().GetDockingSlotWithFleet(fleet) == null; frame++)
		{
			yield return null;
		}
		window.SendMessage("OnNextIdleFleetCb", null);
		screen = Gui.GuiService.GetWindow<FleetsScreen>(false);
		for (int frame = 0; frame < 60 && !screen.SelectedGarrisons.Contains(fleet); frame++)
		{
			yield return null;
		}
		steps.Add("screen shown " + screen.Shown + " on the mothership's fleet " + screen.SelectedGarrisons.Contains(fleet));
		Services.GetService<IEndTurnService>().UnregisterValidator(docking);
	}
}
