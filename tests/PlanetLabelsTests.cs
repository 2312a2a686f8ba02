using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// The windows of a view level: a star system's level opened from its galaxy label shows its planet
// labels, whose buttons build and colonize.
[Collection("Start")]
public class PlanetLabelsTests
{
	[Fact]
	public void TheHomeSystemsLevelShowsItsPlanetLabelsAndALabelsPanelQueuesAnImprovementFromItsItem()
	{
		List<string> labelled = new List<string>();
		PlanetConstructiblePanel panel = null;
		Planet home = null;
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 2)
			{
				PlanetLabelsWindow_SystemManagement window = PlanetLabelsTests.OpenHomeSystem(empire);
				Assert.True(window.Shown);
				labelled.AddRange(PlanetLabelsTests.Labels(window).Select(label => label.Planet.LocalizedName));
				PlanetLabel_SystemManagement homeLabel = PlanetLabelsTests.Labels(window).First(label => label.ColonizedPlanet != null);
				home = homeLabel.Planet;
				homeLabel.SendMessage("OnBuildInfrastructureCb", null);
				panel = window.ConstructiblePanel;
				Assert.True(panel.Shown);
				Assert.Same(home, panel.Planet);
				panel.ConstructibleTable.GetChildren<StarSystemConstructibleItem>(true).Find(item => item.GuiConstructible.Name == "PlanetImprovementDustMine").SendMessage("OnClickCb", null);
			}
			else if (turn == 3)
			{
				Assert.Contains("PlanetImprovementDustMine", home.ColonizedPlanet.PlanetImprovements.Select(improvement => improvement.PlanetImprovementDefinition.Name.ToString()));
			}
		});
		Assert.Equal(home.StarSystemNode.Planets.Select(planet => planet.LocalizedName), labelled);
	}

	[Fact]
	public void AFreePlanetOfTheHomeSystemIsColonizedFromItsLabelsColonizeButton()
	{
		Planet free = null;
		EconomyJobTests.Play(8, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 2)
			{
				PlanetLabel_SystemManagement label = PlanetLabelsTests.Labels(PlanetLabelsTests.OpenHomeSystem(empire)).First(candidate => candidate.ColonizedPlanet == null && candidate.ColonizationConstructible != null);
				free = label.Planet;
				label.SendMessage("OnColonizeCb", null);
			}
		});
		Assert.NotNull(free.ColonizedPlanet);
	}

	// From a new game: the next-idle-fleet button opens the fleets screen on the mothership's fleet, whose
	// super-colonize button takes the view to the home system's level, where a planet label founds the
	// home system; that level then shows its managed labels. The super colonizer, made a fleet from the
	// home hangar and sent by the fleet cursor to the nearest free system, settles it from its own label.
	[Fact]
	public void TheHomeSystemAndThenAFreeSystemAreSettledFromTheFleetsScreenAndTheSystemsOrbitalLabels()
	{
		List<string> steps = new List<string>();
		Fleet settler = null;
		StarSystemNode home = null;
		StarSystemNode target = null;
		int stage = 0;
		EconomyJobTests.Play(8, (turn, empire) =>
		{
			FleetsScreen fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>(false);
			if (turn == 1 || (stage == 4 && settler.NodePosition == target.NodePosition) || (stage == 5 && !fleetsScreen.SelectedGarrisons.Contains(settler)))
			{
				if (stage == 4)
				{
					steps.Add(target + " reached:" + PlanetLabelsTests.OrbitalLabels().Count);
				}
				Gui.GuiService.GetWindow<EndTurnWindow>(false).SendMessage("OnNextIdleFleetCb", null);
				stage = (turn == 1) ? 1 : 5;
			}
			else if (stage == 1 || stage == 5)
			{
				fleetsScreen.RefreshNow();
				fleetsScreen.FleetActionsPanel.FleetActionsTable.GetChildren<FleetActionButtonSuperColonize>(true)[0].SendMessage("OnClickCb", null);
				List<PlanetLabel_SystemOrbital> labels = PlanetLabelsTests.OrbitalLabels();
				steps.Add(Gui.GuiGameWindowService.FocusedStarSystemNode + ":" + labels.Count);
				labels.Find(label => label.ColonizeButton.AgeTransform.Enable).SendMessage("OnColonizePlanetCb", null);
				stage++;
			}
			else if (stage == 2)
			{
				home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.Node;
				steps.Add(home + ":" + PlanetLabelsTests.Labels(Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false)).Count);
				PlanetLabelsTests.OpenSystem(home);
				StarSystemHangarPanel hangarPanel = Gui.GuiService.GetWindow<StarSystemScreen>(false).GetComponentsInChildren<StarSystemHangarPanel>(true)[0];
				ShipItem item = hangarPanel.ShipTable.GetChildren<ShipItem>(false).Find(candidate => candidate.GuiShip.Ship.ShipDesign.DefaultName == "ShipDesignSuperColonizer");
				item.SelectionToggle.State = true;
				item.SendMessage("OnSwitchCb", null);
				hangarPanel.SendMessage("OnCreateFleetCb", null);
				stage = 3;
			}
			else if (stage == 3 && PlanetLabelsTests.DockingSlot(empire.GetAgency<DepartmentOfDefense>().Fleets.Last()) != null)
			{
				settler = empire.GetAgency<DepartmentOfDefense>().Fleets.Last();
				// The target's level, opened from its galaxy label before the fleet is in orbit there, shows its labels once it is.
				target = PlanetLabelsTests.SendToTheNearestFreeSystem(settler);
				steps.Add(target + " seen:" + PlanetLabelsTests.OrbitalLabels().Count);
				stage = 4;
			}
			else if (stage == 6)
			{
				steps.Add(string.Join(",", empire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems.Select(system => system.Node.ToString())));
				stage = 7;
			}
		});
		Assert.Equal(new[] { home + ":" + home.Planets.Count, home + ":" + home.Planets.Count, target + " seen:0", target + " reached:" + target.Planets.Count, target + ":" + target.Planets.Count, home + "," + target }, steps);
	}

	// The player's stored faction has no super colonizer: its home is founded at the start. A colonizer
	// queued from the home list, made a fleet from the hangar and sent by the fleet cursor to the nearest
	// free system, settles a planet there from the colonize button of that system's orbital label.
	[Fact]
	public void AColonizerBuiltAtTheHomeSettlesAFreeSystemFromItsOrbitalLabel()
	{
		List<string> steps = new List<string>();
		Fleet settler = null;
		StarSystemNode home = null;
		StarSystemNode target = null;
		string galaxySize = Cyrotor.Unity.Framework.Application.Registry.GetValue(NewGameScreen.GalaxySizeRegistryPath);
		Cyrotor.Unity.Framework.Application.Registry.SetValue(GameSettingManager.CompetitorSlotRegistryPathPrefix + "0/Faction", "FactionMajorUnitedEmpire");
		Cyrotor.Unity.Framework.Application.Registry.SetValue(NewGameScreen.GalaxySizeRegistryPath, "Small");
		try
		{
			EconomyJobTests.Play(6, (turn, empire) =>
			{
				StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
				StarSystemHangarPanel hangarPanel = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0];
				ShipItem built = hangarPanel.ShipTable.GetChildren<ShipItem>(false).Find(item => item.GuiShip.Ship.ShipDesign.DefaultName == "ShipDesignColonizer");
				if (turn == 1)
				{
					home = screen.ColonizedStarSystem.Node;
					steps.Add(empire.Faction.Name + ":" + empire.GetAgency<DepartmentOfDefense>().Fleets.Count);
					screen.GetComponentsInChildren<StarSystemConstructiblePanel>(true)[0].ConstructibleTable.GetChildren<StarSystemConstructibleItem>(false).Find(item => ((ShipDesign)item.GuiConstructible.Constructible).DefaultName == "ShipDesignColonizer").SendMessage("OnClickCb", null);
				}
				else if (built != null)
				{
					built.SelectionToggle.State = true;
					built.SendMessage("OnSwitchCb", null);
					hangarPanel.SendMessage("OnCreateFleetCb", null);
				}
				else if (target == null && empire.GetAgency<DepartmentOfDefense>().Fleets.Count == 1 && PlanetLabelsTests.DockingSlot(empire.GetAgency<DepartmentOfDefense>().Fleets[0]) != null)
				{
					settler = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
					target = PlanetLabelsTests.SendToTheNearestFreeSystem(settler);
					steps.Add(target + " seen:" + PlanetLabelsTests.OrbitalLabels().Count);
				}
				else if (target != null && settler.NodePosition == target.NodePosition && !settler.IsDestroyed)
				{
					PlanetLabelsTests.OpenSystem(target);
					// The labels refresh at the next frame's update.
					List<PlanetLabel_SystemOrbital> labels = PlanetLabelsTests.OrbitalLabels();
					labels.ForEach(label => label.RefreshNow());
					steps.Add(target + " reached:" + labels.Count(label => label.ColonizeButton.AgeTransform.Enable));
					labels.Find(label => label.ColonizeButton.AgeTransform.Enable).SendMessage("OnColonizePlanetCb", null);
				}
				else if (target != null && steps.Count == 3)
				{
					steps.Add(string.Join(",", empire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems.Select(system => system.Node.ToString())));
				}
			});
		}
		finally
		{
			Cyrotor.Unity.Framework.Application.Registry.Remove(GameSettingManager.CompetitorSlotRegistryPathPrefix + "0/Faction");
			Cyrotor.Unity.Framework.Application.Registry.Remove(NewGameScreen.GalaxySizeRegistryPath);
			if (galaxySize != null)
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue(NewGameScreen.GalaxySizeRegistryPath, galaxySize);
			}
		}
		Assert.Equal(new[] { "FactionMajorUnitedEmpire:0", target + " seen:0", target + " reached:" + target.Planets.Count, home + "," + target }, steps);
	}

	// A population marker of the home planet is grabbed and the next-idle-fleet button pressed during the
	// drag: the system screen hides and cancels it, and the level opened again shows the population to grab.
	[Fact]
	public void APopulationDragCancelledByTheSystemScreenHidingLeavesTheMarkersToGrab()
	{
		List<int> populated = new List<int>();
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 2)
			{
				PlanetLabelsTests.PopulatedMarkers(empire)[0].SendMessage("OnDragStartedCb", null);
				Gui.GuiService.GetWindow<EndTurnWindow>(false).SendMessage("OnNextIdleFleetCb", null);
				populated.Add(PlanetLabelsTests.PopulatedMarkers(empire).Count);
				populated.Add(PlanetLabelsTests.Labels(Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false)).First(label => label.ColonizedPlanet != null).ColonizedPlanet.PopulationCount);
			}
		});
		Assert.True(populated[0] > 0 && populated[0] == populated[1]);
	}

	// The home system's level is opened from its galaxy label; the home planet's label shows its markers.
	private static List<PopulationMarker> PopulatedMarkers(Empire empire)
	{
		PopulationEnumerator enumerator = PlanetLabelsTests.Labels(PlanetLabelsTests.OpenHomeSystem(empire)).First(label => label.ColonizedPlanet != null).PlanetPopulationEnumeratorSimple;
		enumerator.RefreshNow();
		return enumerator.PopMarkersContainer.GetChildren<PopulationMarker>(true).FindAll(marker => marker.AgeTransform.Visible && marker.GuiPopulation != null);
	}

	[Fact]
	public void TheInGameChatWindowIsThereInAGame()
	{
		bool shown = false;
		EconomyJobTests.Play(1, (turn, empire) => shown = Gui.GuiService.GetWindow<InGameChatWindow>(false).Shown);
		Assert.True(shown);
	}

	// The other empire's mothership, sunk by the player's scouts where it stands, lies in its system as a
	// wreck: the system's level, opened from its galaxy label, shows the wreck's window listing it.
	[Fact]
	public void AnEnemyMothershipSunkInItsSystemIsListedByTheWreckWindowOfTheSystemsLevel()
	{
		Fleet attacked = null;
		string theirs = null;
		List<string> listed = new List<string>();
		EconomyJobTests.Play(5, (turn, us) =>
		{
			Empire them = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			if (turn == 0)
			{
				attacked = them.GetAgency<DepartmentOfDefense>().Fleets[0];
				theirs = them.Name;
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
				PlanetLabelsTests.OpenSystem(((Game)Services.GetService<IGameService>().Game).Galaxy.GetGameNode(attacked.NodePosition));
			}
			else if (turn == 4)
			{
				WreckedMothershipLabelWindow window = Gui.GuiService.GetWindow<WreckedMothershipLabelWindow>(false);
				Assert.True(window.Shown);
				listed.AddRange(window.CuriositiesTable.GetChildren<WreckedMothershipItem>(false).Select(item => item.WreckedMothership.Mothership.Empire.Name.ToString()));
			}
		});
		Assert.Equal(new[] { theirs }, listed);
	}

	// A probe launched by the player's mothership flies off with its label on the galaxy, which tells the
	// turns it has left.
	[Fact]
	public void AProbeLaunchedByTheMothershipShowsItsLabelWithItsTurnsLeft()
	{
		List<string> shown = new List<string>();
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 1)
			{
				// The fleet's launch button posts this action with the direction picked on the galaxy.
				Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
				EntityActionDefinition launch = EntityActionDefinition.GetEntityActionDefinition(LaunchProbeFleetAction.ActionDefinitionReference);
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(empire.Index, launch, fleet, launch.BuildEntityActionContext(fleet, new UnityEngine.Vector3(1f, 0f, 0f))));
			}
			else if (turn == 2)
			{
				Probe probe = empire.GetAgency<DepartmentOfDefense>().Probes.Single();
				ProbeLabelsWindow window = Gui.GuiService.GetWindow<ProbeLabelsWindow>(false);
				shown.AddRange(window.LabelsContainer.GetComponentsInChildren<ProbeLabel>().Where(label => label.Shown).Select(label => (label.Entity == probe) + ":" + label.DurationLabel.Text));
			}
		});
		Assert.Equal(new[] { "True:2[turn]" }, shown);
	}

	// The user clicks the home system's label on the galaxy: its level shows the planet labels.
	private static PlanetLabelsWindow_SystemManagement OpenHomeSystem(Empire empire)
	{
		PlanetLabelsTests.OpenSystem(empire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems[0].Node);
		return Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false);
	}

	private static void OpenSystem(GameNode node)
	{
		StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == node);
		label.SendMessage("OnRequestManagementView", null);
	}

	// With the fleet's docking slot selected, a right click on the nearest system without a colony; the
	// target's level is then opened from its galaxy label.
	private static StarSystemNode SendToTheNearestFreeSystem(Fleet settler)
	{
		StarSystemNode target = ((Game)Services.GetService<IGameService>().Game).Galaxy.GameNodes.OfType<StarSystemNode>().Where(node => node.Planets.Count > 0 && !Services.GetService<IColonizedStarSystemRepositoryService>().GetValues(node.NodePosition).Any()).OrderBy(node => GalaxyPosition.Distance(node.GalaxyPosition, settler.GalaxyPosition)).First();
		Services.GetService<Cyrotor.Unity.View.ICursorService>().Select(PlanetLabelsTests.DockingSlot(settler));
		FleetsScreen fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>(false);
		fleetsScreen.RefreshNow();
		fleetsScreen.FleetsManagementPanel.FleetLinesTable.GetChildren<FleetLine>(false).Find(line => line.GuiGarrison.Garrison == settler).SendMessage("OnToggleCb", null);
		UnityEngine.GameObject nodeObject;
		Services.GetService<IGalaxyEntityFactoryService>().TryGetValue(target.GUID, out nodeObject);
		Cyrotor.Unity.View.CursorTarget[] targets = new Cyrotor.Unity.View.CursorTarget[] { nodeObject.GetComponent<Cyrotor.Unity.View.CursorTarget>() };
		Cyrotor.Unity.View.Cursor cursor = Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor;
		HackingJobTests.Call(cursor, "OnCursorEnter", (object)targets);
		HackingJobTests.Call(cursor, "OnCursorDown", Cyrotor.Unity.View.MouseButton.Right, targets);
		HackingJobTests.Call(cursor, "OnCursorUp", Cyrotor.Unity.View.MouseButton.Right, targets);
		PlanetLabelsTests.OpenSystem(target);
		return target;
	}

	private static List<PlanetLabel_SystemOrbital> OrbitalLabels()
	{
		return Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemOrbital>(false).PlanetLabelsContainer.GetChildren<PlanetLabel_SystemOrbital>(true).FindAll(label => label.Shown);
	}

	private static DockingSlotCursorTarget DockingSlot(Fleet fleet)
	{
		return Services.GetService<IVisibleDockingSlotRepositoryService>().GetDockingSlotWithFleet(fleet);
	}

	private static List<PlanetLabel_SystemManagement> Labels(PlanetLabelsWindow_SystemManagement window)
	{
		return window.PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true).FindAll(label => label.Shown);
	}
}
