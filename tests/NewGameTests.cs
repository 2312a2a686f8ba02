/*
 * Starts whole games, either through StartTests.Run with command-line settings or by driving the
 * main menu's new-game screen frame by frame. Each test then inspects the game the services hold
 * afterwards. Start appends two empires, one turn and a 5000-frame cap to every run, fails the
 * test on a non-zero exit code and returns the log so assertions can search it. Registry values a
 * test changes are put back in finally blocks, since the tests share the "Start" collection. One
 * test needs no game at all: it builds a bare galaxy to check the mothership-count formula.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

[Collection("Start")]
public class NewGameTests
{
	[Fact]
	public void ALaunchedGameHoldsPlanetsTheSettingsFactionsStartingMothershipsAndMinorEmpires()
	{
		string log = NewGameTests.Start("-galaxysize", "Tiny");
		Game game = (Game)Services.GetService<IGameService>().Game;
		// With two empires a Tiny galaxy is expected to hold 2 * 2 + 2 = 6 nodes; the other tests
		// expect the same shape, empires times a per-size factor plus two.
		Assert.Equal(2 * 2 + 2, game.Galaxy.GameNodes.Length);
		Assert.All(game.Galaxy.StarSystemNodes, node => Assert.NotEmpty(node.Planets));
		Assert.Equal(new string[] { "FactionSophons", "FactionTerrans" }, new string[] { game.Empires[0].Faction.Name, game.Empires[1].Faction.Name });
		// There are two more starting positions than major empires; the minor empires read theirs
		// from the same array by their own index, as the loop below does.
		Assert.Equal(game.MajorEmpiresCount + 2, game.Galaxy.StartingPositions.Length);
		foreach (MajorEmpire empire in game.EnumerableMajorEmpires)
		{
			Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
			Assert.Equal(game.Galaxy.StartingPositions[empire.Index], fleet.NodePosition);
			// Each major's first fleet holds exactly two ships, in this order: a Mothership, then
			// a super colonizer.
			Assert.Collection(fleet.Ships, ship => Assert.IsType<Mothership>(ship), ship => Assert.True(ship.IsSuperColonizer));
		}
		foreach (MinorEmpire empire in game.EnumerableMinorEmpires)
		{
			DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
			Assert.Equal(game.Galaxy.StartingPositions[empire.Index], interior.HomeSystemNode.NodePosition);
			// Passing the log makes a failure show the run's output.
			Assert.True(interior.HomeSystem.PopulationCount > 0, log);
		}
	}

	[Fact]
	public void AFactionWhoseDownloadableContentIsNotOwnedIsRefusedToTheSlotThatChoseIt()
	{
		string path = GameSettingManager.CompetitorSlotRegistryPathPrefix + "0/Faction";
		// Slot 0's faction is read from the registry when the game is set up, so it is set before
		// Start.
		Cyrotor.Unity.Framework.Application.Registry.SetValue(path, "FactionUmbralChoir");
		string log;
		try
		{
			log = NewGameTests.Start("-galaxysize", "Tiny");
		}
		finally
		{
			// Removed even if Start throws, so later starts in the collection find no faction for
			// slot 0.
			Cyrotor.Unity.Framework.Application.Registry.Remove(path);
		}

		Game game = (Game)Services.GetService<IGameService>().Game;
		// The faction is both reported as refused and played by no major empire.
		Assert.Contains("the faction 'FactionUmbralChoir' is refused", log);
		Assert.All(game.EnumerableMajorEmpires, empire => Assert.NotEqual("FactionUmbralChoir", empire.Faction.Name.ToString()));
	}

	[Fact]
	public void TheMothershipsSuperColonizationFoundsTheHomeSystemAndNoSecondOneWhereNoPlanetIsFree()
	{
		NewGameTests.Start("-galaxysize", "Tiny");
		Game game = (Game)Services.GetService<IGameService>().Game;
		MajorEmpire empire = (MajorEmpire)game.Empires[0];
		Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
		StarSystemNode node = (StarSystemNode)game.Galaxy.GetGameNode(fleet.NodePosition);
		EntityActionDefinition definition = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference);
		// The first planet of the node the mothership stands on is the target of the
		// super-colonization.
		OrderEntityAction order = new OrderEntityAction(empire.Index, definition, fleet, new EntityActionContext_Planet(node.Planets[0]));
		Assert.True(empire.PreprocessOrder(order));
		Steps.Run(empire.ProcessOrder(order));
		// Once the home system is founded, super-colonizing the same node's last planet is refused
		// at preprocessing.
		Assert.False(empire.PreprocessOrder(new OrderEntityAction(empire.Index, definition, fleet, new EntityActionContext_Planet(node.Planets[node.Planets.Count - 1]))));
		// The home system checks come after the labour department's first entity action is
		// terminated.
		empire.GetAgency<DepartmentOfLabour>().TerminateEntityAction(empire.GetAgency<DepartmentOfLabour>().EntityActions[0]);
		DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
		Assert.Same(node, interior.HomeSystemNode);
		Assert.Equal(StarSystemState.Colony, interior.HomeSystem.State);
		Assert.True(interior.HomeSystem.IsHomeSystem);
		Assert.True(interior.HomeSystem.PopulationCount > 0);
	}

	[Fact]
	public void EachPopulationGrowsOnALuxuryOfItsOptionsThatTheGalaxysDepositsHold()
	{
		NewGameTests.Start("-galaxysize", "Tiny");
		Galaxy galaxy = ((Game)Services.GetService<IGameService>().Game).Galaxy;
		IPopulationsManagementService populations = Services.GetService<IPopulationsManagementService>();
		// Every population definition in the database must grow on a luxury that is among its
		// options and present in this galaxy.
		foreach (PopulationDefinition population in Databases.GetDatabase<PopulationDefinition>(false))
		{
			StaticString luxury = populations.GetPopulationLuxury(population.Name);
			Assert.Contains(luxury, population.GrowthBoostLuxuryOptions);
			Assert.True(galaxy.IsLuxuryExistent(luxury));
		}
	}

	[Fact]
	public void AnUnknownGalaxySizeIsReportedAndTheDefaultSizeIsPlayed()
	{
		string log = NewGameTests.Start("-galaxysize", "Boundless");
		Game game = (Game)Services.GetService<IGameService>().Game;
		Assert.Contains("Unknown galaxy size 'Boundless'", log);
		// The default size, with two empires, gives 2 * 4 + 2 = 10 nodes.
		Assert.Equal(2 * 4 + 2, game.Galaxy.GameNodes.Length);
	}

	[Fact]
	public void TheStartingMothershipCountComesFromTheRegistryFormulaOrFallsBackToOne()
	{
		// A galaxy with six game nodes: the formula below yields 6 / 3 = 2, so EmpireCount
		// evaluates to 3 here.
		Galaxy galaxy = new Galaxy(0, 3, new GameNode[6], null, new NodePosition[3]);
		string path = "Gameplay/Empire/Agencies/DepartmentOfDefense/StartingMothershipCountFormula";
		// The current formula, if any, is kept so the finally block can restore it.
		string formula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(path);
		try
		{
			Cyrotor.Unity.Runtime.Runtime.Registry.SetValue(path, "GameNodeCount / EmpireCount");
			Assert.Equal(2, Mothership.GetStartingNumberOfMotherships(galaxy));
			Cyrotor.Unity.Runtime.Runtime.Registry.Remove(path);
			// With no formula in the registry the count falls back to 1.
			Assert.Equal(1, Mothership.GetStartingNumberOfMotherships(galaxy));
		}
		finally
		{
			// A formula that was absent to begin with stays absent, since it was removed above.
			if (formula != null)
			{
				Cyrotor.Unity.Runtime.Runtime.Registry.SetValue(path, formula);
			}
		}
	}

	// The main menu's new game entry opens the new-game screen: a Tiny galaxy and three empires picked on its
	// controls are played once its launch button is pressed; a second launch, with the controls left as they
	// show (the command line's settings), plays those.
	[Fact]
	public void TheSettingsPickedOnTheNewGameScreenOpenedFromTheMainMenuArePlayedOnceLaunched()
	{
		// Tiny with three empires gives 3 * 2 + 2 = 8 nodes.
		Assert.Equal(new int[] { 3, 3 * 2 + 2 }, NewGameTests.LaunchFromTheMainMenu("Tiny", "3", null));
		// With nothing picked, the command line's Small galaxy with two empires gives 2 * 3 + 2 =
		// 8 nodes.
		Assert.Equal(new int[] { 2, 2 * 3 + 2 }, NewGameTests.LaunchFromTheMainMenu(null, null, null));
	}

	// The faction picked on the new-game screen's faction droplist is the local player's, the first empire's.
	[Fact]
	public void TheFactionPickedOnTheNewGameScreenIsPlayedByTheLocalPlayer()
	{
		NewGameTests.LaunchFromTheMainMenu("Tiny", null, "FactionTerrans");
		Assert.Equal("FactionTerrans", ((Game)Services.GetService<IGameService>().Game).Empires[0].Faction.Name.ToString());
	}

	// The majors and the star systems of the game launched from the new-game screen with those picks.
	private static int[] LaunchFromTheMainMenu(string galaxySize, string competitorCount, string faction)
	{
		// Each launch starts from empty databases, a user directory of its own and a command line
		// that stops at the main menu.
		Databases.Clear();
		GameApplication.UserDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "StartTests");
		GameApplication.CommandLineArguments = new GameApplication.CommandLine(new string[] { "-mainmenu", "-galaxysize", "Small", "-empires", "2", "-turns", "1" });
		UnityEngine.Application.streamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
		UnityEngine.Application.isPlaying = true;
		UnityEngine.GameObject gameObject = new UnityEngine.GameObject("NewGameTests");
		// The loop runs frames of one thirtieth of a second.
		EngineLoop loop = new EngineLoop(1f / 30f);
		loop.AddRoot(gameObject);
		gameObject.AddComponent<GameApplication>();
		loop.AwakeNewBehaviours();
		NewGameScreen screen = null;
		try
		{
			// The loop stops when the one-turn game quits, or after 5000 frames.
			while (loop.FrameCount < 5000 && !Cyrotor.Unity.Framework.Application.IsQuitting)
			{
				loop.RunFrame();
				MainMenuScreen menu = (Gui.GuiService != null) ? Gui.GuiService.GetWindow<MainMenuScreen>(false) : null;
				// Checking screen == null drives the menu only once per launch; later frames just
				// play the game.
				if (screen == null && menu != null && menu.Shown)
				{
					menu.GetEntryButton(MainMenuScreen.NewGameEntry).Activate();
					screen = Gui.GuiService.GetWindow<NewGameScreen>(false);
					Assert.True(screen.Shown);
					foreach (NewGameSettingItem item in screen.CategoriesTable.GetComponentsInChildren<NewGameSettingItem>())
					{
						// Only the GalaxySize and CompetitorCount items are changed; a null pick
						// leaves the droplist on the value it shows.
						string picked = (item.Setting.Name == "GalaxySize") ? galaxySize : ((item.Setting.Name == "CompetitorCount") ? competitorCount : null);
						if (picked != null)
						{
							item.Droplist.SelectItem(Array.FindIndex(item.Setting.ItemDefinitions, definition => definition.Name == picked));
						}
					}
					if (faction != null)
					{
						// The faction is found by its localized name's position in the droplist's
						// item table.
						screen.FactionDroplist.SelectItem(Array.IndexOf(screen.FactionDroplist.ItemTable, Databases.GetDatabase<MajorFaction>().GetValue(faction).LocalizedName));
					}
					screen.LaunchButton.Activate();
				}
			}
		}
		finally
		{
			// Reset even on failure, so later tests do not run with isPlaying set.
			UnityEngine.Application.isPlaying = false;
		}
		Game game = (Game)Services.GetService<IGameService>().Game;
		// Returns the majors' count, then the galaxy's node count.
		return new int[] { game.MajorEmpiresCount, game.Galaxy.GameNodes.Length };
	}

	private static string Start(params string[] settings)
	{
		List<string> args = new List<string>(settings);
		// Appended after the caller's settings, so every run ends after one turn or 5000 frames.
		args.AddRange(new string[] { "-empires", "2", "-turns", "1", "-frames", "5000" });
		int exitCode;
		string log = StartTests.Run(out exitCode, args.ToArray());
		Assert.True(exitCode == 0, log);
		return log;
	}
}
