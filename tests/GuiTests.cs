/*
 * Runs whole games headless and checks the game's GUI through them: the control banner's toggles
 * and screens, the star system and fleets screens, galaxy labels, notifications, the end turn and
 * chat windows, option saving and keyboard lighting. Most tests hand a callback to
 * EconomyJobTests.Play and branch on the turn number it is given. Others drive the application
 * frame by frame through the private Play, which tells them each state the game client enters, or
 * run Program.Main through Start and then inspect what it left behind. The tests share
 * process-wide state: services, the Gui statics, registry entries and
 * GameApplication.UserDirectory. So the tests that write options point the user folder at a fresh
 * temporary directory and remove their registry keys in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Xunit;

/// <summary>
/// xUnit runs tests of one named collection one after another, never in parallel, which the shared
/// services and static state above require.
/// </summary>
[Collection("Start")]
public class GuiTests
{
	[Fact]
	public void AfterTheStartTheScreensOpenAndCloseThroughTheBannerAndTheHomeLabelForThePlayersEmpire()
	{
		// Cleared on each checking turn, so the assertion after the game sees only the last turn's
		// list of screens that opened.
		List<string> shown = new List<string>();
		int ran = 0;
		// Stays null until the first callback, so the first call only sets up the game and the
		// later calls do the checks.
		StarSystemNode node = null;
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (node == null)
			{
				// The screens open on a game past its start: the mothership super-colonizes the first system.
				Fleet mothership = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
				// The mothership's node is read before super-colonization; the later assertions
				// show this node becomes the player's home system.
				node = (StarSystemNode)((Game)Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game).Galaxy.GetGameNode(mothership.NodePosition);
				// The return after this leaves the checks to a later turn, once the colony exists.
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			Assert.True(Gui.GuiGameWindowService.GameReady);
			Assert.Same(empire, Gui.PlayerEmpire);
			shown.Clear();
			// Each toggle is switched on and straight back off; a screen still locked doesn't
			// show, so it is left out of the list rather than failing the test.
			foreach (ControlBannerToggle toggle in Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles)
			{
				toggle.Toggle.Switch();
				if (toggle.Screen.Shown)
				{
					shown.Add(toggle.Screen.GetType().Name);
				}

				// The second switch closes the screen, and asserting it is hidden keeps the next
				// toggle from starting with another screen open.
				toggle.Toggle.Switch();
				Assert.False(toggle.Screen.Shown);
			}

			// The home system's label opens its screen, whose title's close button goes back to the galaxy.
			StarSystemScreen starSystemScreen = GuiTests.OpenFromItsLabel(node);
			Assert.True(starSystemScreen.Shown);
			Assert.Same(node, starSystemScreen.StarSystemNode);
			Assert.Same(empire, starSystemScreen.ColonizedStarSystem.Empire);
			// Calls the close handler by name, as a click on the title's close button would.
			starSystemScreen.SendMessage("OnTitleCloseCb", null);
			Assert.False(starSystemScreen.Shown);
		});
		// With the home system founded, the technology screen opens too; the military and diplomacy screens wait for their unlock and a met empire.
		Assert.Equal("EmpireScreen,SenateScreen,EconomyScreen,TechnologyScreen,NarrativeScreen,AcademyScreen", string.Join(",", shown));
	}

	[Fact]
	public void EachControlBannerToggleOpensItsScreenWithItsPanelsAndClosesItTheMilitaryOneOnceUnlocked()
	{
		// Collects every screen name that opened over the whole run; it is never cleared.
		List<string> opened = new List<string>();
		EconomyJobTests.Play(1, (turn, empire) =>
		{
			ControlBanner banner = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner;
			foreach (ControlBannerToggle toggle in banner.Toggles)
			{
				toggle.Toggle.Switch();
				if (toggle.Screen.Shown)
				{
					opened.Add(toggle.Screen.GetType().Name);
					// The senate screen must show its senators and active laws panels as soon as
					// it opens.
					if (toggle.Screen is SenateScreen)
					{
						Assert.True(((SenateScreen)toggle.Screen).SenatorsPanel.Shown && ((SenateScreen)toggle.Screen).ActiveLawsPanel.Shown);
					}
					else if (toggle.Screen is NarrativeScreen)
					{
						// The player's first quest is shown in the selected quest panel.
						Assert.Equal(empire.Index, ((NarrativeScreen)toggle.Screen).SelectedQuest.EmpireIndex);
						Assert.True(((NarrativeScreen)toggle.Screen).SelectedQuestPanel.Shown);
					}
				}

				toggle.Toggle.Switch();
				Assert.False(toggle.Screen.Shown);
			}

			// Before the unlock, the military toggle must not have opened its screen.
			Assert.DoesNotContain("MilitaryScreen", opened);
			// Sets the base value to 1 and refreshes the empire so the derived properties are
			// recomputed and the banner sees the unlock.
			empire.SetPropertyBaseValue(SimulationProperties.Empire.MilitaryScreenGameplayUnlocked, 1f);
			empire.Refresh(false);
			// Index 4 is the banner's military toggle; the next test asserts the same toggle holds
			// a MilitaryScreen.
			banner.Toggles[4].Toggle.Switch();
			Assert.True(banner.Toggles[4].Screen.Shown);
			// The juggernaut side panel is bound to the player's empire.
			Assert.Same(empire, ((MilitaryScreen)banner.Toggles[4].Screen).MilitaryJuggernautStatusSidePanel.MajorEmpire);
			banner.Toggles[4].Toggle.Switch();
		});
		// The technology and diplomacy screens wait for a home system and a met empire; the academy opens with the hero gauges.
		Assert.Equal("EmpireScreen,SenateScreen,EconomyScreen,NarrativeScreen,AcademyScreen", string.Join(",", opened));
	}

	[Fact]
	public void TheFoundedHomeAndTheResearchedMilitaryTechnologyUnlockTheirTogglesAndTheMilitaryOneOpensItsScreenAndLightsItsKey()
	{
		// Gets two entries on each of turns 0, 1 and 2: the technology toggle's state, then the
		// military one's.
		List<bool> enabled = new List<bool>();
		bool opened = false;
		bool lit = false;
		// The lighting option turned on is saved with the options of a user folder of the test's own.
		string previousUserDirectory = GameApplication.UserDirectory;
		// A GUID in "N" format is 32 hex digits with no dashes, so each run gets a folder of its
		// own.
		string userDirectory = Path.Combine(Path.GetTempPath(), "GuiTests" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		try
		{
			// Turns 0 to 2 record the toggles' states, and turn 3 only checks the lighting and
			// closes the screen.
			EconomyJobTests.Play(4, (turn, empire) =>
			{
				ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles[4];
				// The keyboard was cleared on turn 2 before the screen opened, so a green F8 here
				// can only come from the banner's refresh since then.
				if (turn == 3)
				{
					// The banner lit the key as it refreshed, in the frames after the screen opened.
					lit = Corale.Colore.Core.Chroma.Instance.Keyboard[Corale.Colore.Razer.Keyboard.Key.F8].Green == 255;
					toggle.Toggle.Switch();
					return;
				}

				// Toggles[4] must hold the military screen for the indices used in this test to
				// mean what the assertions expect.
				Assert.IsType<MilitaryScreen>(toggle.Screen);
				// The banner refreshes its toggles itself, with no click: the technology one once the home is founded.
				enabled.Add(Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles[3].AgeTransform.Enable);
				enabled.Add(toggle.AgeTransform.Enable);
				// Turn 0 founds the home, queues the military technology and turns on keyboard
				// lighting, so later turns can see each toggle unlock.
				if (turn == 0)
				{
					EconomyJobTests.SuperColonize(empire);
					EconomyJobTests.PostAsThePlayer(new OrderQueueResearch(empire.Index, "TechnologyMilitaryDoctrine"));
					Cyrotor.Unity.Framework.Services.GetService<IGuiOptionsService>().EnableRazerChroma = true;
				}
				else if (turn == 2)
				{
					Corale.Colore.Core.Chroma.Instance.Keyboard.Clear();
					toggle.Toggle.Switch();
					opened = toggle.Screen.Shown;
				}
			});
		}
		finally
		{
			// Removes the option's registry entry so the lighting stays off for later tests.
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/EnableRazerChroma");
			GameApplication.UserDirectory = previousUserDirectory;
			// Deletes the folder with everything the options saved into it.
			Directory.Delete(userDirectory, true);
		}
		// Read in pairs of (technology, military): turn 0 gives (false, false) before the home
		// exists, turn 1 gives (true, false) once it is founded, and turn 2 gives (true, true)
		// after the research completes.
		Assert.Equal(new[] { false, false, true, false, true, true }, enabled);
		Assert.True(opened);
		Assert.True(lit);
	}

	[Fact]
	public void EachControlBannerTogglesTooltipShowsItsScreensTitleDescriptionAndShortcut()
	{
		// The checks below run on the banner that the finished run left behind.
		GuiTests.Start();
		foreach (ControlBannerToggle toggle in Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles)
		{
			// Builds the tooltip now rather than waiting for a frame's refresh.
			toggle.Refresh();
			string name = toggle.Screen.GetType().Name;
			// The content is made from the screen's type name; for EconomyScreen it must begin
			// "%EconomyScreenTitle\n%EconomyScreenDescription\n%InputBindingsShortcutTitle".
			Assert.StartsWith("%" + name + "Title\n%" + name + "Description\n%InputBindingsShortcutTitle", toggle.AgeTransform.AgeTooltip.Content);
		}
	}

	[Fact]
	public void TheEconomyScreenOpenedFromTheBannerListsTheMarketsLots()
	{
		List<string> listed = new List<string>();
		// The market's lots are listed once the first turn is over.
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			// Only the second callback checks the market, after the first turn has ended.
			if (turn != 1)
			{
				return;
			}

			// Index 2 is the economy toggle; the cast below fails if the banner order changes.
			ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles[2];
			toggle.Toggle.Switch();
			MarketplacePanel marketplacePanel = ((EconomyScreen)toggle.Screen).MarketplacePanel;
			Assert.True(marketplacePanel.Shown);
			foreach (IGuiTradableSection section in marketplacePanel.BuyableItemsPanel.AvailableGuiTradableSections)
			{
				foreach (IGuiTradable tradable in section.GuiTradables)
				{
					// Each listed tradable is cast to GuiBuyable to reach the market lot behind it
					// and its reference name.
					listed.Add(((GuiBuyable)tradable).Tradable.GetReferenceName().ToString());
				}
			}
			toggle.Toggle.Switch();
			// Closing the economy screen from the banner also hides its marketplace panel.
			Assert.False(marketplacePanel.Shown);
		});
		Assert.Contains("Strategic1", listed);
		Assert.Contains("EmpireResearch", listed);
	}

	[Fact]
	public void AFleetLeftWithMovesIsIdleAndTheEndTurnWindowsNextIdleFleetButtonSelectsItsDockingSlotAndOpensTheFleetsScreenOnItsShips()
	{
		Fleet idle = null;
		Cyrotor.Unity.View.CursorService cursorService = null;
		// EconomyJobTests.Play returns the game's log text, which is searched at the end.
		string log = EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 1)
			{
				// The fleet has been left unmoved, so on turn 1 it counts as the one idle fleet
				// shown by the label.
				idle = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
				EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>(false);
				Assert.True(window.NextIdleFleetButton.Enable);
				Assert.Equal("1", window.IdleFleetsCountLabel.Text);
				// Kept outside the callback so turn 2 can read the selection and the end of the
				// test can prove turn 1's branch ran.
				cursorService = (Cyrotor.Unity.View.CursorService)Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
				// Calls the button's handler by name, as pressing the next idle fleet button
				// would.
				window.SendMessage("OnNextIdleFleetCb", null);
			}
			else if (turn == 2)
			{
				// Once the galaxy is seen from its overview, the fleet's docking slot is selected and the fleets screen lists the fleet with its ships.
				DockingSlotCursorTarget dockingSlot = (DockingSlotCursorTarget)cursorService.SelectedTarget;
				Assert.Same(idle, dockingSlot.GalaxyFleets[0].Fleet);
				FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>(false);
				Assert.True(screen.Shown);
				Assert.Equal(new Garrison[] { idle }, screen.SelectedGarrisons);
				Assert.True(idle.ShipsCount > 0);
				// Clears the selection so the fleets screen doesn't stay open through the rest of
				// the game.
				cursorService.Select(null);
			}
		});
		Assert.NotNull(cursorService);
		// The log must not hold this message about failing to build a requested context.
		Assert.DoesNotContain("did not allow the function to build the requested context", log);
	}

	[Fact]
	public void TheHomeSystemsDockingSlotWithItsHangarSelectedOnTheGalaxyOpensTheFleetsScreenOnTheHangarAndItsShips()
	{
		Hangar hangar = null;
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			// The hangar is looked up at the home system's node position, which exists only after
			// the turn-0 super-colonization.
			hangar = empire.GetAgency<DepartmentOfDefense>().GetHangar(empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.Node.NodePosition);
			DockingSlotCursorTarget dockingSlot = Cyrotor.Unity.Framework.Services.GetService<IVisibleDockingSlotRepositoryService>().GetDockingSlotWithHangar(hangar);
			// As a click on the slot does.
			Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>().Select(dockingSlot);
			FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>(false);
			Assert.True(screen.Shown);
			// Contains rather than Equal is used because the screen may list more garrisons than
			// the hangar.
			Assert.Contains(hangar, screen.Garrisons);
			Assert.True(hangar.ShipsCount > 0);
			// Deselecting closes the screen again before the game goes on.
			Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>().Select(null);
		});
		// Proves the checking branch ran on turn 1.
		Assert.NotNull(hangar);
	}

	[Fact]
	public void TheStarSystemScreenAskedForASecondSystemWhileShownShowsThatSystem()
	{
		StarSystemNode other = null;
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}

			StarSystemNode home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.Node;
			// Picks the first star system other than the home whose label stands over it, that is
			// one the player knows; OpenFromItsLabel asserts the same, and First throws if there
			// is none.
			other = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<StarSystemNode>(((Game)Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game).Galaxy.GameNodes), node => node != home && GuiTests.Label(node).Shown);
			StarSystemScreen starSystemScreen = GuiTests.OpenFromItsLabel(home);
			Assert.Same(home, starSystemScreen.StarSystemNode);
			// The second request arrives while the screen is still shown and must retarget it
			// rather than close it.
			GuiTests.OpenFromItsLabel(other);
			Assert.True(starSystemScreen.Shown);
			Assert.Same(other, starSystemScreen.StarSystemNode);
			// With the other system shown, the screen has no colonized system bound.
			Assert.Null(starSystemScreen.ColonizedStarSystem);
			starSystemScreen.SendMessage("OnTitleCloseCb", null);
		});
		Assert.NotNull(other);
	}

	[Fact]
	public void TheLoadingWindowShowsWhileTheGameLaunchesWithATipAndSetsTheKeyboardsDefaultColourFromThePalette()
	{
		List<string> loadingStates = new List<string>();
		// A placeholder until the callback reads the palette colour; the final assertion compares
		// against whatever was read.
		Corale.Colore.Core.Color expected = new Corale.Colore.Core.Color((byte)0, (byte)0, (byte)0);
		GuiTests.Play((client, state) =>
		{
			// The window service can be null in the earliest states, before the GUI services
			// exist; each state name is recorded only once.
			if (Gui.GuiGameWindowService != null && Gui.GuiGameWindowService.IsInLoadingWindow && !loadingStates.Contains(state.GetType().Name))
			{
				loadingStates.Add(state.GetType().Name);
				// Slot 0's colour index picks the expected colour out of the visible empire
				// palette.
				Cyrotor.Unity.Session.LobbySlot slot = ((Cyrotor.Unity.Session.ILobbySlotProvider)client.Session)[0];
				// The palette is copied to a list so it can be indexed by the slot's colour index.
				expected = new List<Corale.Colore.Core.Color>(Gui.GetVisibleEmpireChromaColors())[slot.ColorIndex];
			}
		});
		LoadingWindow loadingWindow = Gui.GuiService.GetWindow<LoadingWindow>(false);
		// The loading window must still be up when the client enters the launched state.
		Assert.Contains("GameClientState_GameLaunched", loadingStates);
		// By the end of the run the loading window has closed.
		Assert.False(loadingWindow.Shown);
		// The tip label shows a loading tip key.
		Assert.StartsWith("%LoadingTip", loadingWindow.TipLabel.Text);
		Assert.Equal(expected, Gui.ChromaService.DefaultChromaColor);
	}

	[Fact]
	public void TheStarSystemScreenAskedForAnotherEmpiresSystemOpensWithNoColonyBoundAndCloses()
	{
		StarSystemNode other = null;
		StarSystemScreen starSystemScreen = null;
		EconomyJobTests.Play(1, (turn, empire) =>
		{
			// Picks a star system that is the home of an empire with a higher index than the
			// player's, so it belongs to another empire.
			other = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<StarSystemNode>(((Game)Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game).Galaxy.GameNodes), node => node.HomeSystemEmpireIndex > empire.Index);
			starSystemScreen = Gui.GuiService.GetWindow<StarSystemScreen>(true);
			// Asks for the system's management view by GUID, which is what shows the screen.
			Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(other.GUID);
			Assert.True(starSystemScreen.Shown);
			Assert.Same(other, starSystemScreen.StarSystemNode);
			Assert.Null(starSystemScreen.ColonizedStarSystem);
			// The null cast picks the overload; going back to the galaxy overview hides the
			// screen.
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel((IGameEntityWithGalaxyPosition)null);
			Assert.False(starSystemScreen.Shown);
		});
		Assert.NotNull(other);
	}

	[Fact]
	public void WhileAGameIsOnTheGalaxyLabelsAreBoundToEveryStarSystemAndStandOverThoseThePlayerKnows()
	{
		List<string> known = new List<string>();
		List<string> shown = new List<string>();
		// The player's fleets have looked around once the first turn is over.
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			// Both lists are cleared on each call, so the final comparison uses the last turn's
			// exploration.
			known.Clear();
			shown.Clear();
			StarSystemLabelsWindow window = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false);
			Assert.True(window.Shown);
			Assert.Same(empire, window.LookingEmpire);
			// One label per game node is expected, bound through its GameNode.
			StarSystemLabel[] labels = window.GetComponentsInChildren<StarSystemLabel>();
			GameNode[] nodes = ((Game)Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game).Galaxy.GameNodes;
			Assert.Equal(nodes.Length, labels.Length);
			foreach (GameNode node in nodes)
			{
				// Array.Find returns null when no label is bound to the node, which the next
				// assertion turns into a failure.
				StarSystemLabel label = Array.Find(labels, candidate => candidate.GameNode == node);
				Assert.NotNull(label);
				// Identified and any exploration state above it count as known.
				if (node.Exploration[empire] >= EntityExploration.State.Identified)
				{
					known.Add(node.Name.ToString());
				}

				if (label.Shown)
				{
					shown.Add(node.Name.ToString());
				}
			}
		});
		Assert.NotEmpty(known);
		// Both lists follow the node order, so equality means exactly the known systems have
		// visible labels.
		Assert.Equal(known, shown);
	}

	[Fact]
	public void AnUnlockedTechnologyIsListedInThePlayersNotifications()
	{
		GuiTests.Start();
		TechnologyDefinition technology = Cyrotor.Unity.Framework.Databases.GetDatabase<TechnologyDefinition>(true).GetValue("TechnologyEngines");
		// Raising the event straight through the event service makes the notification service add
		// a notification for the player.
		Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>().Notify(new EventTechnologyUnlocked(Gui.PlayerEmpire, technology));
		// Find returns null when no matching notification exists, so the next assertion fails
		// rather than throwing.
		GuiNotification notification = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationTechnologyUnlocked);
		Assert.NotNull(notification);
		// A technology unlock is shown in the information kind of notification window.
		Assert.IsType<InformationNotificationWindow>(notification.NotificationWindow);
	}

	[Fact]
	public void TheSuperColonizersReturnToServiceAtTheEndOfTheFirstTurnIsToldByARoleNotification()
	{
		string description = null;
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				// Subscribed on turn 0 so the event raised when the first turn ends is caught.
				Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += (sender, e) =>
				{
					// The null check keeps the first recovery's description only.
					if (e.RaisedEvent is EventShipLockedInGarrisonRecovered && description == null)
					{
						// Reads the description of the notification the GUI built for the
						// recovered ship.
						description = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(each => each is NotificationShipLockedReactivated).GetDescription();
					}
				};
			}
		});

		// The description key names the super colonizer role.
		Assert.Equal("%NotificationShipLockedReactivatedShipRoleSuperColonizerDescription", description);
	}

	[Fact]
	public void AGuiOptionAndAGameplayOptionChangedAreStillSetAtTheNextStart()
	{
		// A fresh folder, so nothing saved by earlier runs is read back.
		string userDirectory = Path.Combine(Path.GetTempPath(), "GuiTests" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		try
		{
			GuiTests.Start();
			Cyrotor.Unity.Framework.Services.GetService<IGuiOptionsService>().ExpandFleetPanels = true;
			Cyrotor.Unity.Framework.Services.GetService<IGameplayOptionsService>().EnableColonizationCutscenes = false;
			// Quitting is where the changed options get written out before the restart.
			Cyrotor.Unity.Framework.Application.Quit();
			// Removing the registry entries means the values seen after the restart come from what
			// the first run saved in the user folder.
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/ExpandFleetPanels");
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/EnableColonizationCutscenes");
			// A second full start reads the options back.
			GuiTests.Start();
			Assert.True(Cyrotor.Unity.Framework.Services.GetService<IGuiOptionsService>().ExpandFleetPanels);
			Assert.False(Cyrotor.Unity.Framework.Services.GetService<IGameplayOptionsService>().EnableColonizationCutscenes);
		}
		finally
		{
			// Clears the entries again in case an assertion failed before the first removal.
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/ExpandFleetPanels");
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/EnableColonizationCutscenes");
			// Resets the user folder before deleting it, so later tests don't point at a missing
			// directory.
			GameApplication.UserDirectory = null;
			Directory.Delete(userDirectory, true);
		}
	}

	[Fact]
	public void ANotificationTypesAutoPopUpTurnedOffInItsWindowPopsUpNoMoreWhileAnotherTypeDoesAndStaysOffAtTheNextStart()
	{
		string userDirectory = Path.Combine(Path.GetTempPath(), "GuiTests" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		try
		{
			GuiTests.Start();
			Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
			TechnologyDefinition technology = Cyrotor.Unity.Framework.Databases.GetDatabase<TechnologyDefinition>(true).GetValue("TechnologyEngines");
			eventService.Notify(new EventTechnologyUnlocked(Gui.PlayerEmpire, technology));
			// The first technology notification pops up at once as the current notification.
			GuiNotification shown = Gui.GuiNotificationService.CurrentGuiNotification;
			Assert.IsType<NotificationTechnologyUnlocked>(shown);
			// The shown window is refreshed at the next frame's update.
			shown.NotificationWindow.RefreshNow();
			// AutoPopupToggle is a non-public instance property, so it is reached through
			// reflection.
			AgeControlToggle autoPopupToggle = (AgeControlToggle)typeof(NotificationWindow).GetProperty("AutoPopupToggle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(shown.NotificationWindow);
			// Switching it off turns off auto pop-up for this notification type only.
			autoPopupToggle.Switch();
			// Minimizing by the handler's name leaves no current notification.
			shown.NotificationWindow.SendMessage("OnMinimizeCb", null);
			Assert.Null(Gui.GuiNotificationService.CurrentGuiNotification);
			// A second technology unlock must not pop up now that its type is off.
			eventService.Notify(new EventTechnologyUnlocked(Gui.PlayerEmpire, technology));
			Assert.Null(Gui.GuiNotificationService.CurrentGuiNotification);
			// A notification of another type still pops up.
			eventService.Notify(new EventEmpireFreeSuperColonization(Gui.PlayerEmpire));
			Assert.NotNull(Gui.GuiNotificationService.CurrentGuiNotification);
			Cyrotor.Unity.Framework.Application.Quit();
			// With the registry entry removed, the restart can only take the setting from the user
			// folder.
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/Notifications/AutoPopupNotificationTechnologyUnlocked");
			GuiTests.Start();
			// The turned-off type stays off after the restart, and the other type keeps auto
			// pop-up on.
			Assert.False(Gui.GuiNotificationSettingsService.GetAutoPopupStatus("NotificationTechnologyUnlocked"));
			Assert.True(Gui.GuiNotificationSettingsService.GetAutoPopupStatus("NotificationEmpireFreeSuperColonization"));
		}
		finally
		{
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/Notifications/AutoPopupNotificationTechnologyUnlocked");
			GameApplication.UserDirectory = null;
			Directory.Delete(userDirectory, true);
		}
	}

	[Fact]
	public void WithTheLightingOptionTurnedOnAControlBannerToggleLightsItsScreensKeyAndWithItOffNothingIsSent()
	{
		IGuiOptionsService guiOptionsService = null;
		// Captured once so every turn reads and clears the same keyboard.
		Corale.Colore.Core.Keyboard keyboard = Corale.Colore.Core.Chroma.Instance.Keyboard;
		List<bool> shown = new List<bool>();
		// Holds the blue value of F3 right after the default colour is changed.
		int blue = 0;
		bool lit = false;
		// Starts true so the final assertion fails unless turn 2 actually reads the key.
		bool sent = true;
		// The lighting option turned on is saved with the options of a user folder of the test's own.
		string previousUserDirectory = GameApplication.UserDirectory;
		string userDirectory = Path.Combine(Path.GetTempPath(), "GuiTests" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		try
		{
			// The banner refreshes its toggles, and with them the keys, in the frames after a screen opens.
			EconomyJobTests.Play(3, (turn, empire) =>
			{
				guiOptionsService = Cyrotor.Unity.Framework.Services.GetService<IGuiOptionsService>();
				// Index 2 is the economy toggle, whose key in this test is F3.
				ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles[2];
				Assert.IsType<EconomyScreen>(toggle.Screen);
				if (turn == 0)
				{
					// Turned on in the game that started with it off, the lighting follows the default colour's changes.
					Assert.False(guiOptionsService.EnableRazerChroma);
					guiOptionsService.EnableRazerChroma = true;
					keyboard.Clear();
					// With lighting on, F3 takes the new default colour at once, which is why blue
					// reads 3 right after the clear.
					Gui.ChromaService.UpdateDefaultChromaColor(new Corale.Colore.Core.Color((byte)1, (byte)2, (byte)3), true);
					blue = keyboard[Corale.Colore.Razer.Keyboard.Key.F3].Blue;
				}
				else if (turn == 1)
				{
					// Turn 0 left the economy screen open, so the banner has lit F3 green since
					// then.
					lit = keyboard[Corale.Colore.Razer.Keyboard.Key.F3].Green == 255;
					toggle.Toggle.Switch();
					// Turned off before the screen is opened again below, so that refresh must
					// send nothing to the keyboard.
					guiOptionsService.EnableRazerChroma = false;
					keyboard.Clear();
				}
				else
				{
					// After the clear on turn 1, any key set now would have come from the banner
					// with lighting off.
					sent = keyboard.IsSet(Corale.Colore.Razer.Keyboard.Key.F3);
				}

				// The toggle switches on every turn: open on turn 0, open again on turn 1 after
				// the close above, and closed on turn 2, which gives true, true, false.
				toggle.Toggle.Switch();
				shown.Add(toggle.Screen.Shown);
			});
		}
		finally
		{
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/EnableRazerChroma");
			GameApplication.UserDirectory = previousUserDirectory;
			Directory.Delete(userDirectory, true);
		}
		Assert.Equal(3, blue);
		Assert.Equal(new[] { true, true, false }, shown);
		Assert.True(lit);
		// With lighting off, F3 was never set again after the clear.
		Assert.False(sent);
	}

	[Fact]
	public void TheEndTurnWindowsButtonAsksToEndTheTurn()
	{
		GuiTests.Start();
		EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>(false);
		Assert.True(window.Shown);
		IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		bool requested = false;
		EventHandler onRequested = (sender, e) => requested = true;
		// Removed in finally, so the handler doesn't outlive the test even if SendMessage throws.
		endTurnService.EndTurnRequested += onRequested;
		try
		{
			// Calls the end turn button's handler by name.
			window.SendMessage("OnEndTurnCb");
		}
		finally
		{
			endTurnService.EndTurnRequested -= onRequested;
		}
		Assert.True(requested);
	}

	[Fact]
	public void TheEndTurnWindowLoadedWithTheViewServiceSwitchesTheScanViewOnAndOffWithItsPendingNotificationButton()
	{
		GuiTests.Start();
		EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>(false);
		IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		// The window must hold the same view and notification services that the Services registry
		// gives out.
		Assert.Same(viewService, window.ViewService);
		Assert.Same(Gui.GuiNotificationService, window.GuiNotificationService);
		// The first press switches the scan view on.
		window.SendMessage("OnPendingNotificationCb");
		// Applies the view groups' visibility now rather than at the next frame.
		window.RefreshNow();
		// In scan view the scan group shows and the normal group is hidden.
		Assert.True(viewService.InScanViewMode);
		Assert.True(window.ScanViewGroup.Visible);
		Assert.False(window.NormalViewGroup.Visible);
		// A second press switches back to the normal view.
		window.SendMessage("OnPendingNotificationCb");
		window.RefreshNow();
		Assert.False(Gui.GuiGameWindowService.IsInScanView);
		Assert.True(window.NormalViewGroup.Visible);
	}

	[Fact]
	public void TheEndTurnButtonPressedAsThePlayersTurnStartsEndsTheTurnOnceAndTheGameGoesOn()
	{
		int finished = 0;
		// True means the game quit by itself before Play's frame limit.
		bool quit = GuiTests.Play((client, state) =>
		{
			// Presses end turn as the player's turn 1 starts; the later Finished state entries
			// show whether that ended the turn once.
			if (client.Game.Turn == 1 && state is GameClientState_Turn_Main)
			{
				Gui.GuiService.GetWindow<EndTurnWindow>(false).SendMessage("OnEndTurnCb");
			}
			else if (client.Game.Turn == 1 && state is GameClientState_Turn_Finished)
			{
				finished++;
			}
		});
		Assert.True(quit);
		// Exactly one Finished entry for turn 1, so the press ended the turn once and the game
		// went on to quit.
		Assert.Equal(1, finished);
	}

	[Fact]
	public void AChatLineGoesThroughTheServerToThePlayersItsOptionNamesAndAnEmptyOneIsDropped()
	{
		System.Collections.Generic.List<ChatMessage> received = new System.Collections.Generic.List<ChatMessage>();
		Cyrotor.Interop.Steamworks.SteamID player = default(Cyrotor.Interop.Steamworks.SteamID);
		GuiTests.Play((client, state) =>
		{
			if (client.Game.Turn == 1 && state is GameClientState_Turn_Main)
			{
				IChatClientService chat = Cyrotor.Unity.Framework.Services.GetService<IChatClientService>();
				// Subscribed only when the turn 1 main state is entered.
				chat.OnChatMessageReceived += (sender, e) => received.Add(e.Message);
				player = Cyrotor.Unity.Framework.Services.GetService<IPlayerRepositoryService>().GetPlayerByEmpireIndex(Gui.PlayerEmpire.Index).SteamID;
				// A whitespace-only line is dropped and never reaches the players.
				chat.PostMessage(new ChatMessage("  "));
				chat.PostMessage(new ChatMessage("hello"));
				// Posted with an alliance recipient, which must come back with the network scope
				// added.
				chat.PostMessage(new ChatMessage(player, null, "allies", ChatMessageOption.RecipientAlliance));
				// Nothing arrives at once; messages come back through the server in later frames.
				Assert.Empty(received);
			}
		});
		Assert.Equal(2, received.Count);
		Assert.Equal("hello", received[0].Text);
		// A plain message gets network scope and global recipients, and its sender is the player's
		// Steam ID.
		Assert.Equal(ChatMessageOption.ScopeNetwork | ChatMessageOption.RecipientGlobal, received[0].Option);
		Assert.Equal(player, received[0].Sender);
		// The alliance message keeps its recipient and gets the network scope, which makes two
		// received messages in all.
		Assert.Equal(ChatMessageOption.ScopeNetwork | ChatMessageOption.RecipientAlliance, received[1].Option);
	}

	[Fact]
	public void TwoLinesTypedInTheInGameChatWindowGoThroughTheServerAndAreShownThereAndAnEmptyOneIsDropped()
	{
		InGameChatWindow window = null;
		List<string> shown = null;
		GuiTests.Play((client, state) =>
		{
			// Turn 2 reads the chat lines, after turn 1's messages have made their way through the
			// server.
			if (client.Game.Turn == 2 && state is GameClientState_Turn_Main)
			{
				// Each child row's ChatLine gives the text it shows.
				shown = window.InGameChatPanel.ChatLinesTable.Children.ConvertAll(child => child.GetComponent<ChatLine>().ChatMessage.Text);
			}
			else if (client.Game.Turn == 1 && state is GameClientState_Turn_Main)
			{
				// The chat window is one of the game's windows, shown from the game's start.
				window = Gui.GuiService.GetWindow<InGameChatWindow>(false);
				Assert.True(window.Shown);
				foreach (string line in new string[] { "hello", "  ", "again" })
				{
					// Typing is simulated by replacing the field's text and then calling the
					// validate handler by name.
					window.InGameChatPanel.ChatTextField.ReplaceInputText(line);
					window.InGameChatPanel.SendMessage("OnTextFieldValidateCb");
				}
			}
		});
		// The whitespace-only line is dropped, leaving the two others in the order they were
		// typed.
		Assert.Equal(new string[] { "hello", "again" }, shown);
	}

	[Fact]
	public void AFleetClickedOnTheGalaxyIsListedAndSelectedByTheFleetsScreenUntilItCloses()
	{
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn != 1)
			{
				return;
			}

			Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
			// The galaxy view shows the fleet with its galaxy object and cursor target.
			UnityEngine.GameObject fleetObject;
			// The galaxy entity factory maps the fleet's GUID to its galaxy game object.
			Assert.True(Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityFactoryService>().TryGetValue(fleet.GUID, out fleetObject));
			// The fleet's GalaxyFleet component is used through its GalaxyGarrison type for its
			// cursor target.
			GalaxyGarrison galaxyGarrison = fleetObject.GetComponent<GalaxyFleet>();
			// As the fleet's label does when clicked.
			Cyrotor.Unity.View.ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
			cursorService.Select(galaxyGarrison.CursorTarget);
			// The cursor is changed as well as the selection, matching what the fleet's label does
			// when clicked.
			cursorService.ChangeCursor(typeof(GalaxyGarrisonCursor), galaxyGarrison);
			FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>(false);
			IGuiSelectedGarrisonsRepositoryService selection = Cyrotor.Unity.Framework.Services.GetService<IGuiSelectedGarrisonsRepositoryService>();
			Assert.True(screen.Shown);
			// The screen and the selected garrisons repository must hold only this fleet.
			Assert.Equal(new Garrison[] { fleet }, screen.Garrisons);
			Assert.Equal(new Garrison[] { fleet }, selection.Garrisons);
			// A click beside the fleet selects nothing, and the screen closes at its next refresh.
			cursorService.Select(null);
			// Refreshing now applies the empty selection without waiting for a frame.
			screen.RefreshNow();
			Assert.False(screen.Shown);
			// Closing the screen also empties the repository's selection.
			Assert.Empty(selection.Garrisons);
		});
	}

	[Fact]
	public void AHeroChosenInTheRecruitmentWindowIsListedInThePlayersNotifications()
	{
		List<GuiNotification> listed = new List<GuiNotification>();
		// Records every notification added to the player's list while it is subscribed.
		System.ComponentModel.CollectionChangeEventHandler onListed = (sender, e) => listed.Add((GuiNotification)e.Element);
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 1)
			{
				Gui.GuiNotificationService.PlayerEmpireNotificationsCollectionChanged += onListed;
				// Opens the hero recruitment notification's window as a click on its item would.
				HeroRecruitmentNotificationWindow window = (HeroRecruitmentNotificationWindow)HeroJobTests.OpenFromItsItem(candidate => candidate is NotificationHeroRecruitment).NotificationWindow;
				// Double-clicks the first hero card shown in the window.
				window.SendMessage("OnHeroDoubleClickCb", window.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>()[0]);
			}
		});
		// Unsubscribed after the game so the handler doesn't outlive the test.
		Gui.GuiNotificationService.PlayerEmpireNotificationsCollectionChanged -= onListed;
		NotificationHeroRecruited recruited = (NotificationHeroRecruited)listed.Find(candidate => candidate is NotificationHeroRecruited);
		Assert.NotNull(recruited);
		// The recruited notification is bound to the player's first active hero.
		Assert.Same(Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0], recruited.GuiHero.Hero);
		Assert.Equal("%NotificationHeroRecruitedDescription", recruited.GetDescription());
	}

	[Fact]
	public void TheTechnologyScreenListsTheGamesTechnologiesAndThePlayersResearchQueue()
	{
		List<string> queued = new List<string>();
		int listed = 0;
		EconomyJobTests.Play(2, (turn, empire) =>
		{
			if (turn == 0)
			{
				// The banner opens the technology screen once the home system is founded.
				EconomyJobTests.SuperColonize(empire);
				// Two research orders are queued here; on turn 1 the screen's queue holds only
				// "TechnologyEngines".
				EconomyJobTests.PostAsThePlayer(new OrderQueueResearch(empire.Index, "TechnologyShields"));
				EconomyJobTests.PostAsThePlayer(new OrderQueueResearch(empire.Index, "TechnologyEngines"));
				return;
			}

			// Found by screen type rather than by index; First throws if no toggle holds the
			// technology screen.
			ControlBannerToggle toggle = System.Linq.Enumerable.First(Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles, candidate => candidate.Screen is TechnologyScreen);
			toggle.Toggle.Switch();
			TechnologyScreen screen = (TechnologyScreen)toggle.Screen;
			Assert.True(screen.Shown);
			// One item per technology, so the count must match the technology database's size.
			listed = screen.TechnologyItemByGuiTechnology.Count;
			queued = screen.GuiTechnologiesQueue.ConvertAll(technology => technology.Name.ToString());
			toggle.Toggle.Switch();
		});
		Assert.Equal(Cyrotor.Unity.Framework.Databases.GetDatabase<TechnologyDefinition>(false).GetValues().Length, listed);
		Assert.Equal(new string[] { "TechnologyEngines" }, queued);
	}

	// The galaxy's label of the node, which stands over it once the player knows it.
	private static StarSystemLabel Label(StarSystemNode node)
	{
		// First throws when no label is bound to the node.
		return System.Linq.Enumerable.First(Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>(), candidate => candidate.GameNode == node);
	}

	// The user clicks the system's label on the galaxy, which opens the system's screen.
	private static StarSystemScreen OpenFromItsLabel(StarSystemNode node)
	{
		// Fails the test if the label is hidden, since only labels standing over the galaxy can be
		// clicked.
		StarSystemLabel label = GuiTests.Label(node);
		Assert.True(label.Shown);
		// Calls the label's handler by name, as a click on it would.
		label.SendMessage("OnRequestManagementView", null);
		// Returned whether shown or not; callers assert that it opened.
		return Gui.GuiService.GetWindow<StarSystemScreen>(false);
	}

	// Plays three turns from the start, telling the action each state the client enters; true when the game quit.
	private static bool Play(Action<GameClient, Cyrotor.Unity.Framework.FiniteState> onEnterState)
	{
		// Two empires and three turns, so a game that runs normally ends and quits well within the
		// frame limit.
		GameApplication.CommandLineArguments = new GameApplication.CommandLine(new string[] { "-empires", "2", "-turns", "3" });
		// Game data is read from the Data folder next to the test binaries.
		UnityEngine.Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "Data");
		UnityEngine.Application.isPlaying = true;
		UnityEngine.GameObject gameObject = new UnityEngine.GameObject("Application");
		// Each frame stands for one thirtieth of a second.
		EngineLoop loop = new EngineLoop(1f / 30f);
		loop.AddRoot(gameObject);
		gameObject.AddComponent<GameApplication>();
		// Awakens the new GameApplication before the first frame runs.
		loop.AwakeNewBehaviours();
		GameClient client = null;
		// The 5000-frame cap stops a game that never quits from running forever.
		while (!Cyrotor.Unity.Framework.Application.IsQuitting && loop.FrameCount < 5000)
		{
			loop.RunFrame();
			Cyrotor.Unity.Session.ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();
			// The client is hooked once, on the first frame its session has one.
			if (client == null && sessionService != null && sessionService.Session != null && sessionService.Session.GameClient != null)
			{
				client = (GameClient)sessionService.Session.GameClient;
				client.StateChange += (sender, e) =>
				{
					// Only state entries reach the callback; other state change actions are
					// ignored.
					if (e.Action == Cyrotor.Unity.Framework.FiniteStateChangeAction.EnterState)
					{
						onEnterState(client, e.State);
					}
				};
			}
		}
		// Read before the forced Quit below, so it says whether the game quit by itself.
		bool quit = Cyrotor.Unity.Framework.Application.IsQuitting;
		Cyrotor.Unity.Framework.Application.Quit();
		// Destroying the root object tears the application down for the next test.
		UnityEngine.Object.Destroy(gameObject);
		return quit;
	}

	/// <summary>
	/// Runs the program to its end and returns what it wrote to the console.
	/// </summary>
	private static string Start()
	{
		TextWriter output = Console.Out;
		StringWriter log = new StringWriter();
		try
		{
			// Console output is captured while the program runs, and the finally block restores it
			// even if Main throws.
			Console.SetOut(log);
			// The game's data is read afresh, not left over from the other tests' tables.
			Cyrotor.Unity.Framework.Databases.Clear();
			// One turn and at most 5000 frames; the services and GUI left behind are what callers
			// inspect.
			Program.Main(new string[] { "-empires", "2", "-turns", "1", "-frames", "5000" });
		}
		finally
		{
			Console.SetOut(output);
		}
		return log.ToString();
	}
}
