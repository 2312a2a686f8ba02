/*
 * Drives the home system's screen as a user would, by sending GUI callbacks as messages inside
 * games run by EconomyJobTests.Play, which calls back with the turn number and the empire. Each
 * test spends turn 0 on EconomyJobTests.SuperColonize and returns, so the screen is only used from
 * turn 1 on. Later turns act on the screen or record what it shows into locals, and the asserts
 * after the game check those records. Items, Click and Lines read the construction list and the
 * queue, and SpaceportTests also reuses OpenTheHomeSystem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's services and databases are statics, so this class shares the non-parallel Start
/// collection with the start and spaceport tests.
/// </summary>
[Collection("Start")]
public class StarSystemScreenTests
{
	[Fact]
	public void TwoShipDesignsAreQueuedFromTheHomeSystemsListAndASecondClickOnAQueuedOneIsRefused()
	{
		List<string> listed = new List<string>();
		// Null until turn 2's reading, which keeps that branch from running a second time.
		List<string> queued = null;
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			if (turn == 1)
			{
				// The list is read before any click, so all five designs are still offered.
				listed.AddRange(StarSystemScreenTests.Items(screen).Select(item => ((ShipDesign)item.GuiConstructible.Constructible).DefaultName));
				// The mothership's item is clicked again before the list follows the queue.
				StarSystemConstructibleItem mothership = StarSystemScreenTests.Click(screen, "ShipDesignMothership");
				StarSystemScreenTests.Click(screen, "ShipDesignSuperColonizer");
				// This is a second click on an item that is already queued; the queue assert below
				// expects it to add nothing.
				mothership.gameObject.SendMessage("OnClickCb", null);
			}
			else if (turn == 2 && queued == null)
			{
				// The queue is read a turn after the clicks.
				queued = StarSystemScreenTests.Lines(screen).Select(line => ((ShipDesign)line.Construction.ConstructibleElement).DefaultName).ToList();
				// Once the mothership and the super colonizer are queued, the list offers only the
				// three other designs.
				Assert.Equal(new[] { "ShipDesignScout", "ShipDesignColonizer", "ShipDesignTroopship" }, StarSystemScreenTests.Items(screen).Select(item => ((ShipDesign)item.GuiConstructible.Constructible).DefaultName));
			}
		});
		Assert.Equal(new[] { "ShipDesignMothership", "ShipDesignSuperColonizer", "ShipDesignScout", "ShipDesignColonizer", "ShipDesignTroopship" }, listed);
		// Two lines, not three: the repeated mothership click was refused.
		Assert.Equal(new[] { "ShipDesignMothership", "ShipDesignSuperColonizer" }, queued);
	}

	[Fact]
	public void InTheQueueTheSecondLineIsDraggedAheadAndBoughtOutAndTheFirstCancelled()
	{
		// One entry each time the queue's collection changes: its pending designs joined by
		// commas.
		List<string> queueStates = new List<string>();
		bool emptied = false;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			if (turn == 1)
			{
				StarSystemScreenTests.Click(screen, "ShipDesignMothership");
				StarSystemScreenTests.Click(screen, "ShipDesignSuperColonizer");
			}
			else if (turn == 2)
			{
				ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(screen.ColonizedStarSystem);
				// The handler is added after turn 1's two clicks, so it only sees turn 2's edits
				// and the turn-end build. The expected states show no entry for the buyout on its
				// own; it first shows as "bought" in the state after the cancel.
				queue.CollectionChanged += (sender, e) => queueStates.Add(string.Join(",", queue.PendingConstructions.Select(construction => ((ShipDesign)construction.ConstructibleElement).DefaultName + (construction.IsAlreadyBoughtOut ? " bought" : string.Empty))));
				List<ConstructionLine> lines = StarSystemScreenTests.Lines(screen);
				Assert.Equal(2, lines.Count);
				// Buyout is enabled on the second line before it is moved.
				Assert.True(lines[1].BuyoutButtons[0].AgeTransform.Enable);
				// Dragging up by 40 puts the colonizer ahead. The expected states record this as a
				// removal that leaves the mothership alone, then an insertion in front of it.
				lines[1].gameObject.SendMessage("OnDragStartedCb", null);
				lines[1].gameObject.SendMessage("OnDragMovedCb", new Vector2(0f, -40f));
				lines[1].gameObject.SendMessage("OnDragCompletedCb", null);
				// The lines were read before the drag, and the expected states show that lines[1]
				// stays the colonizer's line and lines[0] the mothership's.
				lines[1].gameObject.SendMessage("OnBuyoutCb", null);
				lines[0].gameObject.SendMessage("OnCancelCb", null);
			}
			else if (turn == 3)
			{
				// Empty because the mothership was cancelled and the bought-out colonizer was
				// built at turn 2's end.
				emptied = StarSystemScreenTests.Lines(screen).Count == 0;
			}
		});
		// Moved ahead, the mothership cancelled, and the bought out colonizer built at the turn's end.
		Assert.Equal(new[] { "ShipDesignMothership", "ShipDesignSuperColonizer,ShipDesignMothership", "ShipDesignSuperColonizer bought", string.Empty }, queueStates);
		Assert.True(emptied);
	}

	[Fact]
	public void AShipBuiltInTheHomeSystemIsMadeIntoAFleetFromTheHangar()
	{
		Ship built = null;
		Fleet fleet = null;
		EconomyJobTests.Play(6, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			StarSystemHangarPanel hangarPanel = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0];
			// Read every turn, so the branches below see the hangar as it is after the last turn's
			// build.
			List<ShipItem> shipItems = hangarPanel.ShipTable.GetChildren<ShipItem>(false);
			if (turn == 1)
			{
				StarSystemScreenTests.Click(screen, "ShipDesignSuperColonizer");
			}
			else if (built == null && shipItems.Count == 2)
			{
				// Index 1 is the new ship; index 0 is the one the hangar already held.
				ShipItem shipItem = shipItems[1];
				built = shipItem.GuiShip.Ship;
				shipItem.SelectionToggle.State = true;
				// Setting the toggle's state is followed by its switch callback, so the panel
				// takes the ship as selected.
				shipItem.gameObject.SendMessage("OnSwitchCb", null);
				Assert.True(hangarPanel.CreateFleetButton.AgeTransform.Enable);
				hangarPanel.gameObject.SendMessage("OnCreateFleetCb", null);
			}
			else if (built != null && fleet == null)
			{
				// Runs on each turn after the fleet is created until it is found. The ship must
				// have left the hangar table.
				Assert.DoesNotContain(shipItems, shipItem => shipItem.GuiShip.Ship == built);
				// FirstOrDefault leaves fleet null while no fleet holds the ship, so this branch
				// runs again on the next turn.
				fleet = empire.GetAgency<DepartmentOfDefense>().Fleets.FirstOrDefault(candidate => candidate.Ships.Contains(built));
			}
		});
		Assert.NotNull(fleet);
		// The fleet holds only the selected ship.
		Assert.Equal(1, fleet.ShipsCount);
	}

	[Fact]
	public void AScoutAndATroopshipQueuedFromTheHomeSystemsListAreBuiltIntoItsHangar()
	{
		List<string> hangar = null;
		EconomyJobTests.Play(6, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			if (turn == 1)
			{
				StarSystemScreenTests.Click(screen, "ShipDesignScout");
				StarSystemScreenTests.Click(screen, "ShipDesignTroopship");
			}
			else if (hangar == null && StarSystemScreenTests.Lines(screen).Count == 0)
			{
				StarSystemHangarPanel hangarPanel = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0];
				hangar = hangarPanel.ShipTable.GetChildren<ShipItem>(false).Select(item => item.GuiShip.Ship.ShipDesign.DefaultName).ToList();
			}
		});
		// The ship already in the hangar comes first, then the two new ones in the order they were
		// queued.
		Assert.Equal(new[] { "ShipDesignSuperColonizer", "ShipDesignScout", "ShipDesignTroopship" }, hangar);
	}

	// The hangar's sell button asks its question in the message box: Cancel keeps the ship, Ok sells it.
	[Fact]
	public void AShipSoldFromTheHangarIsSoldOnOkAndNotOnCancel()
	{
		List<bool> inTheHangar = new List<bool>();
		int asked = 0;
		EconomyJobTests.Play(8, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			StarSystemHangarPanel hangarPanel = screen.GetComponentsInChildren<StarSystemHangarPanel>(true)[0];
			// Null until the scout is built, and again once it is sold.
			ShipItem built = hangarPanel.ShipTable.GetChildren<ShipItem>(false).Find(shipItem => shipItem.GuiShip.Ship.ShipDesign.DefaultName == "ShipDesignScout");
			if (turn == 1)
			{
				StarSystemScreenTests.Click(screen, "ShipDesignScout");
			}
			else if ((built != null || asked > 0) && inTheHangar.Count < 3)
			{
				inTheHangar.Add(built != null);
				if (built != null)
				{
					built.SelectionToggle.State = true;
					built.gameObject.SendMessage("OnSwitchCb", null);
					hangarPanel.gameObject.SendMessage("OnSellCb", null);
					MessageBoxNonBlockingWindow box = Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(false);
					Assert.True(box.Shown);
					// The first question is cancelled and every later one validated.
					HackingJobTests.Call(box, (++asked == 1) ? "OnCancelCb" : "OnValidateCb");
				}
			}
		});
		Assert.Equal(new[] { true, true, false }, inTheHangar);
	}

	// A left click on a planet at the home system's level, passed on by the cursor under the mouse, opens the planet
	// level, whose scan window shows the planet's figures within its type's bounds; the title's close goes back.
	[Fact]
	public void APlanetClickedAtTheHomeSystemsLevelShowsItsTypesFiguresAndItsCloseButtonGoesBack()
	{
		List<string> types = new List<string>();
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			GameOverlayWindow overlay = Gui.GuiService.GetWindow<GameOverlayWindow>(false);
			// Every planet of the home system goes through the same click, scan, check and close.
			foreach (Planet planet in screen.StarSystemNode.Planets)
			{
				GameObject planetObject;
				Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityFactoryService>().TryGetValue(planet.GUID, out planetObject);
				Cyrotor.Unity.View.CursorTarget[] targets = { planetObject.GetComponent<GalaxyPlanetCursorTarget>() };
				// Calls the current cursor's click handler directly with a left click on the
				// planet's cursor target, as the mouse would.
				HackingJobTests.Call(Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor, "OnCursorClick", Cyrotor.Unity.View.MouseButton.Left, targets);
				// The scan title toggles the scan view; the second call below closes it again.
				overlay.SendMessage("OnTitleScanCb", null);
				PlanetScanViewWindow window = Gui.GuiService.GetWindow<PlanetScanViewWindow>(false);
				// The first stat of the planet type's base stats gives the radius bounds.
				GuiPlanetTypeBaseStats.Stat radius = Cyrotor.Unity.Framework.Databases.GetDatabase<GuiPlanetTypeBaseStats>(false).GetValue(planet.Type).Stats[0];
				string shown = window.PlanetStatsCategoryItemsTableLeft.GetChildren<PlanetStatsCategoryItem>(false)[0].EntriesLabel.Text;
				Assert.Equal(planet, window.Planet);
				// The second space-separated word of the first entry is the shown figure, which
				// must fall within the type's bounds.
				Assert.InRange(float.Parse(shown.Split(' ')[1]), radius.Min, radius.Max);
				types.Add(planet.Type);
				overlay.SendMessage("OnTitleScanCb", null);
				// Goes through the close button's object, as a click on it would.
				overlay.TopTitlePanel.CloseButton.OnActivateObject.SendMessage("OnTitleCloseCb", null);
				Assert.True(screen.Shown && !Gui.GuiService.GetWindow<PlanetScreen>(false).Shown);
			}
		});
		// Needs at least two planet types, so the bounds are checked for more than one type.
		Assert.True(types.Distinct().Count() > 1);
	}

	// A system that holds no colony, opened from its label, has no system to move on from: the Next key leaves the
	// screen on it.
	[Fact]
	public void TheNextKeyOnASystemOpenedWithoutAColonyLeavesTheScreenOnIt()
	{
		StarSystemNode opened = null;
		StarSystemNode shown = null;
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			IColonizedStarSystemRepositoryService colonies = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
			// The first label on a star system that holds no colony.
			StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode is StarSystemNode && !colonies.GetValues(candidate.GameNode.NodePosition).Any());
			opened = (StarSystemNode)label.GameNode;
			label.gameObject.SendMessage("OnRequestManagementView", null);
			StarSystemScreen screen = Gui.GuiService.GetWindow<StarSystemScreen>(true);
			Assert.True(screen.Shown);
			// The key is reported as handled even though the screen stays on the same system.
			Assert.True(screen.HandleInput(Cyrotor.Unity.Input.InputAction.Next));
			shown = screen.StarSystemNode;
		});
		Assert.NotNull(opened);
		Assert.Equal(opened, shown);
	}

	// The user opens the home system from its label on the galaxy.
	internal static StarSystemScreen OpenTheHomeSystem(Empire empire)
	{
		// The first colonized system is taken as the home.
		StarSystemNode home = empire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems[0].Node;
		StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == home);
		label.gameObject.SendMessage("OnRequestManagementView", null);
		StarSystemScreen screen = Gui.GuiService.GetWindow<StarSystemScreen>(true);
		// Every caller gets a screen that is already shown.
		Assert.True(screen.Shown);
		return screen;
	}

	// The list's ship designs.
	private static List<StarSystemConstructibleItem> Items(StarSystemScreen screen)
	{
		// Only ship designs are kept; any other constructibles in the table are skipped.
		return screen.GetComponentsInChildren<StarSystemConstructiblePanel>(true)[0].ConstructibleTable.GetChildren<StarSystemConstructibleItem>(false).FindAll(item => item.GuiConstructible.Constructible is ShipDesign);
	}

	private static StarSystemConstructibleItem Click(StarSystemScreen screen, string designName)
	{
		StarSystemConstructibleItem item = StarSystemScreenTests.Items(screen).First(candidate => ((ShipDesign)candidate.GuiConstructible.Constructible).DefaultName == designName);
		// Fails the test if the design can't be picked, instead of sending a click that does
		// nothing.
		Assert.True(item.AgeTransform.Enable);
		item.gameObject.SendMessage("OnClickCb", null);
		return item;
	}

	private static List<ConstructionLine> Lines(StarSystemScreen screen)
	{
		// The queue's lines in their shown order.
		return screen.GetComponentsInChildren<StarSystemQueuePanel>(true)[0].ConstructionTable.GetChildren<ConstructionLine>(false);
	}
}
