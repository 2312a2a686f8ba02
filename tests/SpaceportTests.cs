using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

// A colonized system's spaceport, and the golden age a super colonization starts: both from a new game
// whose super colonizer founds a second system.
[Collection("Start")]
public class SpaceportTests
{
	// The home system's screen shows its spaceport (two open slots, four locked ones and their tooltip);
	// a population dragged there from the home planet's label is sent, at the turn's end, by an automated
	// ship to the second system picked with the side panel's destination button, and delivered there.
	[Fact]
	public void APopulationMovedIntoTheSpaceportIsSentToTheDestinationAndArrives()
	{
		List<string> slots = null;
		List<string> ship = new List<string>();
		int sent = -1;
		SpaceportTests.Settle(14, (turn, empire, second) =>
		{
			ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
			Fleet automated = empire.GetAgency<DepartmentOfDefense>().Fleets.FirstOrDefault(fleet => fleet.IsAutomated);
			if (second != null && sent < 0)
			{
				sent = turn;
				SpaceportSidePanel panel = StarSystemScreenTests.OpenTheHomeSystem(empire).GetSpaceportSidePanel();
				slots = panel.SpaceportPopulationEnumerator.PopMarkersContainer.GetChildren<PopulationMarker>(false).Select(marker => marker.Locked + ":" + marker.AgeTransform.AgeTooltip.Content).ToList();
				PlanetLabel_SystemManagement label = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false).PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true).First(candidate => candidate.Shown && candidate.ColonizedPlanet != null && candidate.ColonizedPlanet.PopulationCount > 0);
				label.PlanetPopulationEnumeratorFocused.RefreshNow();
				PopulationMarker dragged = label.PlanetPopulationEnumeratorFocused.PopMarkersContainer.GetChildren<PopulationMarker>(false).First(marker => marker.GuiPopulation != null && marker.Rank == 1);
				// Where the screen's layout puts the side panel under the cursor.
				panel.AgeTransform.X = 0f;
				panel.AgeTransform.Y = 0f;
				panel.AgeTransform.Width = 200f;
				panel.AgeTransform.Height = 200f;
				dragged.SendMessage("OnDragStartedCb", null);
				AgeManager.Instance.AgeCursor.ScreenPoint = new Vector2(50f, 50f);
				dragged.SendMessage("OnDragCompletedCb", null);
				panel.SendMessage("OnDestinationButtonCb", null);
				SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(false);
				window.SendMessage("OnSystemSelectionLineCb", window.SystemSelectionLinesTable.GetChildren<SystemSelectionLine>(false).First(line => line.ColonizedStarSystem == second).gameObject);
			}
			else if (sent >= 0 && (automated != null || ship.Count > 0 && !ship.Last().StartsWith("delivered")))
			{
				ship.Add(automated == null ? "delivered, spaceport " + home.Spaceport.PopulationCount : automated.GetPropertyValue("AutomatedShipPopulationCount") + (automated.NodePosition == second.NodePosition ? " at the destination" : " on its way"));
			}
		});
		Assert.Equal(new[] { "False:%SpacePortEmptyPopulationSlotDescription", "False:%SpacePortEmptyPopulationSlotDescription" }.Concat(Enumerable.Repeat("True:%SpacePortLockedPopulationSlotDescription", 4)), slots);
		Assert.Equal("1 on its way", ship.First());
		Assert.Equal("delivered, spaceport 0", ship.Last());
	}

	// The golden age panel's next duration grows a turn each turn up to its maximum from the home's
	// founding (which resets it); the second system, founded with the super colonizer, has a golden age of
	// the turns the panel showed, which its label shows while it lasts, and the panel starts again.
	[Fact]
	public void ASystemFoundedWithTheSuperColonizerHasAGoldenAgeOfThePanelsTurnsAndThePanelStartsAgain()
	{
		List<string> panelTurns = new List<string>();
		List<int> labelled = new List<int>();
		int founded = -1;
		SpaceportTests.Settle(16, (turn, empire, second) =>
		{
			GoldenAgePanel panel = Gui.GuiService.GetWindow<GameOverlayWindow>(false).GoldenAgePanel;
			panel.RefreshNow();
			panelTurns.Add(panel.NextGoldenAgeDurationValue.Text.Split('#')[2]);
			if (second != null)
			{
				founded = (founded < 0) ? turn - 1 : founded;
				StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == second.Node);
				label.RefreshNow();
				labelled.Add(label.GoldenAgeIconGroup.Visible ? 1 : 0);
			}
		});
		int duration = int.Parse(panelTurns[founded]);
		Assert.Equal(Enumerable.Range(0, founded + 1).Select(turn => turn.ToString()), panelTurns.Take(founded + 1));
		Assert.Equal(new[] { "1", "2" }, panelTurns.Skip(founded + 1).Take(2));
		// The founding turn's end is the golden age's first.
		Assert.Equal(Enumerable.Repeat(1, duration - 1).Concat(Enumerable.Repeat(0, labelled.Count - duration + 1)), labelled);
	}

	// Plays a new game: the mothership founds the home, the home hangar's super colonizer is made a fleet
	// and sent with the fleet cursor to the nearest system nobody holds (to another if that one is taken
	// meanwhile), where, the turn after it arrives, it founds a second system from the fleets screen and the
	// system's orbital label. act runs first at each turn's main phase, with the second system once founded.
	private static void Settle(int turns, Action<int, Empire, ColonizedStarSystem> act)
	{
		Fleet settler = null;
		StarSystemNode target = null;
		int arrived = -1;
		EconomyJobTests.Play(turns, (turn, empire) =>
		{
			ColonizedStarSystem second = (target == null) ? null : empire.GetAgency<DepartmentOfTheInterior>().GetStarSystem(target.NodePosition, false);
			act(turn, empire, second);
			IColonizedStarSystemRepositoryService systems = Services.GetService<IColonizedStarSystemRepositoryService>();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 1)
			{
				StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
				StarSystemHangarPanel hangar = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0];
				ShipItem item = hangar.ShipTable.GetChildren<ShipItem>(false).First(candidate => candidate.GuiShip.Ship.IsSuperColonizer);
				item.SelectionToggle.State = true;
				item.SendMessage("OnSwitchCb", null);
				hangar.SendMessage("OnCreateFleetCb", null);
				screen.SendMessage("OnTitleCloseCb", null);
			}
			else if (second == null && (target == null || systems.GetValues(target.NodePosition).Any()))
			{
				settler = empire.GetAgency<DepartmentOfDefense>().Fleets.First(fleet => fleet.Ships.Any(ship => ship.IsSuperColonizer));
				target = ((Game)Services.GetService<IGameService>().Game).Galaxy.GameNodes.OfType<StarSystemNode>().Where(node => node.Planets.Count > 0 && !systems.GetValues(node.NodePosition).Any()).OrderBy(node => GalaxyPosition.Distance(node.GalaxyPosition, settler.GalaxyPosition)).First();
				DiplomacyJobTests.MoveWithTheFleetCursor(settler, target);
				arrived = -1;
			}
			else if (second == null && settler.NodePosition == target.NodePosition && arrived < 0)
			{
				arrived = turn;
			}
			else if (second == null && arrived >= 0)
			{
				FleetsScreenTests.Action<FleetActionButtonSuperColonize>(FleetsScreenTests.OpenTheFleetsScreen(settler)).SendMessage("OnClickCb", null);
				List<PlanetLabel_SystemOrbital> labels = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemOrbital>(false).PlanetLabelsContainer.GetChildren<PlanetLabel_SystemOrbital>(true).FindAll(label => label.Shown && label.Planet.StarSystemNode == target);
				labels.ForEach(label => label.RefreshNow());
				labels.First(label => label.ColonizeButton.AgeTransform.Enable).SendMessage("OnColonizePlanetCb", null);
				Gui.GuiService.GetWindow<StarSystemScreen>(false).SendMessage("OnTitleCloseCb", null);
				Services.GetService<Cyrotor.Unity.View.ICursorService>().Select(null);
			}
		});
	}
}
