using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;
using Path = System.IO.Path;

[Collection("Start")]
public class SaveLoadTests
{
	[Fact]
	public void AGameSavedAtItsMainPhaseLoadsAtTheSavedTurnWithTheSameEmpiresColoniesFleetsAndResearch()
	{
		string userDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		// The game's data is read afresh, not left over from the other tests' tables.
		Databases.Clear();
		GameApplication.CommandLineArguments = new GameApplication.CommandLine(new string[] { "-empires", "2", "-galaxysize", "Small" });
		UnityEngine.Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "Data");
		UnityEngine.Application.isPlaying = true;
		// The game's data is read afresh, not left over from the other tests' tables.
		Databases.Clear();
		GameObject gameObject = new GameObject("Application");
		EngineLoop loop = new EngineLoop(1f / 30f);
		loop.AddRoot(gameObject);
		gameObject.AddComponent<GameApplication>();
		loop.AwakeNewBehaviours();
		string saved = null;
		string loaded = null;
		bool founded = false;
		IGameClient savingClient = null;
		while (loaded == null && loop.FrameCount < 5000)
		{
			loop.RunFrame();
			ISessionService sessionService = Services.GetService<ISessionService>();
			GameClient client = (sessionService != null && sessionService.Session != null) ? sessionService.Session.GameClient as GameClient : null;
			if (client == null || !(client.CurrentState is GameClientState_Turn_Main) || client.Game.Turn < 1)
			{
				continue;
			}
			IGameSerializationService service = Services.GetService<IGameSerializationService>();
			if (!founded)
			{
				// Empire 0's mothership founds its home system through the game's windows; two researches are queued as the technology screen posts them.
				Empire empire = client.Game.Empires[0];
				EconomyJobTests.SuperColonize(empire);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				player.PostOrder(new OrderQueueResearch(empire.Index, "TechnologyShields"));
				player.PostOrder(new OrderQueueResearch(empire.Index, "TechnologyHydroponics"));
				founded = true;
			}
			else if (saved == null && client.Game.Turn == 2)
			{
				client.Game.Empires[0].GetAgency<DepartmentOfScience>().UnlockTechnology("TechnologyEngines", true, true, false, true, true, false);
				saved = SaveLoadTests.Describe(client.Game);
				savingClient = client;
				string savedPath = null;
				service.SaveGame("My game", "MyGame", GameSaveOptions.None, path => savedPath = path, exception => { throw exception; });
				Assert.Equal("My game", service.RetrieveGameSaveDescriptor("MyGame").Title);
				Assert.True(File.Exists(savedPath));
				service.LoadGame(service.RetrieveGameSaveDescriptor("MyGame"));
			}
			else if (client != savingClient)
			{
				loaded = SaveLoadTests.Describe(client.Game);
			}
		}
		Cyrotor.Unity.Framework.Application.Quit();
		UnityEngine.Object.Destroy(gameObject);
		Assert.Contains("researched TechnologyEngines", saved);
		Assert.Matches("in progress TechnologyShields:[0-9.]+ queued [0-9]+TechnologyHydroponics", saved);
		Assert.Matches("fleets [0-9]+@[0-9]+x[0-9]+", saved);
		Assert.Matches("Empire#0 [^;]* home [0-9]+ systems [0-9]+@[0-9]+:0:Colony:[0-9]+pop[1-9]", saved);
		Assert.Matches("Minor#2 [^;]* home [0-9]+ systems [0-9]+@[0-9]+:2:Colony:[0-9]+pop[1-9]", saved);
		Assert.NotNull(loaded);
		Assert.Equal(saved, loaded);
	}

	[Fact]
	public void AQuickLoadedGamePlaysOnWithItsDesignsPopulationsElectionsLawsAndFleetNames()
	{
		GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		TextWriter output = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Databases.Clear();
		EngineLoop loop = EconomyJobTests.StartTheGame("SaveLoadTests", 6);
		GameClient savingClient = null;
		GameClient loadedClient = null;
		bool renamed = false;
		string saved = null;
		string loaded = null;
		string loadedLaws = null;
		try
		{
			while (loop.FrameCount < 5000 && !Cyrotor.Unity.Framework.Application.IsQuitting)
			{
				loop.RunFrame();
				ISessionService sessionService = Services.GetService<ISessionService>();
				GameClient client = (sessionService != null && sessionService.Session != null) ? sessionService.Session.GameClient as GameClient : null;
				if (client == null || !(client.CurrentState is GameClientState_Turn_Main) || client == loadedClient || (client == savingClient && client.Game.Turn == 1))
				{
					continue;
				}
				Empire empire = client.Game.Empires[0];
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				if (savingClient == null)
				{
					// The mothership founds the home system through the game's windows and two scouts are launched as the fleets screen posts them.
					savingClient = client;
					NodePosition home = defense.Fleets[0].NodePosition;
					EconomyJobTests.SuperColonize(empire);
					EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(empire.Index, home, new Dictionary<StaticString, int> { { "ShipDesignScout", 2 } }));
				}
				else if (client == savingClient && !renamed)
				{
					// The scouts' fleet is renamed as the fleet panel does and a law is voted as the laws window does; once the fleet is renamed, the game is quick saved and quick loaded.
					EconomyJobTests.PostAsThePlayer(new OrderRenameFleet(empire.Index, defense.Fleets.Last().GUID, "Vanguard"));
					EconomyJobTests.PostAsThePlayer(new OrderActivateLaw(empire.Index, "LawAcademies"));
					renamed = true;
				}
				else if (client == savingClient && saved == null && defense.Fleets.Last().UserName == "Vanguard")
				{
					saved = SaveLoadTests.DescribeDesignsAndPopulations(client.Game);
					Gui.GuiService.DoQuickSave();
					Gui.GuiService.DoQuickLoad();
				}
				else if (client != savingClient)
				{
					loadedClient = client;
					loaded = SaveLoadTests.DescribeDesignsAndPopulations(client.Game);
					loadedLaws = string.Join(",", empire.GetAgency<DepartmentOfDomesticAffairs>().Senate.ActiveLaws.ConvertAll(activeLaw => activeLaw.LawDefinition.Name.ToString()));
					ShipDesign scout = defense.AvailableShipDesigns.Single(design => design.DefaultName == "ShipDesignScout");
					ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
					EconomyJobTests.PostAsThePlayer(new OrderQueueConstruction(empire.Index, home.GUID, scout.Name, home.GUID));
				}
			}
		}
		finally
		{
			Console.SetOut(output);
		}
		string text = log.ToString();
		Assert.True(loadedClient != null, text);
		Assert.Contains("Vanguard:2 docked", saved);
		Assert.Matches("AffinitySophons:AffinitySophons", saved);
		Assert.Equal(saved, loaded);
		// The scout is built in the home system's hangar from the loaded design; both empires vote each turn.
		DepartmentOfDefense loadedDefense = loadedClient.Game.Empires[0].GetAgency<DepartmentOfDefense>();
		Assert.Contains(loadedDefense.HangarsByGameEntityGUID.Values.SelectMany(hangar => hangar.Ships), ship => ship.ShipDesign != null && ship.ShipDesign.DefaultName == "ShipDesignScout");
		// The voted law is in force again in the loaded game.
		Assert.Equal("LawAcademies", loadedLaws);
		int elections = text.IndexOf("[client] turn 5: GameClientState_Turn_Elections");
		Assert.Equal(2, Regex.Matches(text.Substring(elections, text.IndexOf("[client] turn 5: GameClientState_Turn_ElectionsFinished") - elections), "Using default action").Count);
		Assert.DoesNotContain("Exception", text);
	}

	[Fact]
	public void TheGalaxyGenerationTestPlaysItsGamesInOneProcessEachWithItsOwnAIAndNotifications()
	{
		int exitCode;
		string text;
		try
		{
			text = StartTests.Run(out exitCode, "-executetest", "RunGalaxyGenerationTest", "-frames", "100000");
		}
		finally
		{
			// The test's game settings (its slots' factions) stay out of the other tests' games.
			Cyrotor.Unity.Framework.Application.Registry.Clear();
		}

		Assert.True(exitCode == 0, text);
		Assert.Contains("TestResult=Success", text);
		Assert.Equal(17, Regex.Matches(text, "New game launched").Count);
		// Each size the scenarios ask for is made.
		Assert.DoesNotContain("Unknown galaxy size", text);
		Assert.Contains("Galaxy size 'Colossal': 10 star system(s) an empire.", text);
		Assert.Contains("Galaxy size 'Gigantic': 12 star system(s) an empire.", text);
		// Each game loads its own AI, which synchronizes with it; the notification manager of a closed game hears nothing more.
		for (int index = 0; index < 17; index++)
		{
			Assert.Contains("AI" + index + " synchronized: /empires", text);
		}
		Assert.DoesNotContain("already an AI loaded", text);
		Assert.DoesNotContain("Exception", text);
	}

	[Fact]
	public void EachTurnsEndIsAutosavedAndTheSeriesKeepsAsManySavesAsTheOptionsAllow()
	{
		string userDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		int exitCode;
		string text = StartTests.Run(out exitCode, "-empires", "2", "-turns", "3", "-frames", "5000");
		Assert.True(exitCode == 0, text);
		string directory = GameApplication.CurrentGameSaveDirectory;
		GameSerializationService service = new GameSerializationService();
		Assert.Equal("AutoSave 1", service.RetrieveGameSaveDescriptor("AutoSave 1").Title);
		Assert.Equal("AutoSave 2", service.RetrieveGameSaveDescriptor("AutoSave 2").Title);
		// Five autosaves at most (AutosavesMax): with six there, the seventh leaves room for itself and the four last.
		for (int number = 3; number <= 6; number++)
		{
			File.Copy(Path.Combine(directory, "AutoSave 1.sav"), Path.Combine(directory, "AutoSave " + number + ".sav"), true);
		}
		Assert.Equal(7, service.ProcessIncremental(directory, "AutoSave"));
		Assert.False(File.Exists(Path.Combine(directory, "AutoSave 2.sav")));
		Assert.True(File.Exists(Path.Combine(directory, "AutoSave 3.sav")));
		Directory.Delete(userDirectory, true);
	}

	[Fact]
	public void AGamePlayedTenTurnsIsLoadedInANewStartFromTheLastSaveWithWhatItBuiltRecruitedAndBeganAndPlaysOnElectingItsCouncils()
	{
		GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		Databases.Clear();
		Empire empire = null;
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		// As the fleet action, the fleets screen and the hero notifications post them: the home system is founded, a scout launched, two heroes recruited.
		actions[1] = () =>
		{
			empire = Gui.PlayerEmpire;
			EconomyJobTests.SuperColonize(empire);
			QuestJobTests.Harness.Post(new OrderCreateFleetFromShipDesignName(empire.Index, empire.GetAgency<DepartmentOfDefense>().Fleets[0].NodePosition, new Dictionary<StaticString, int> { { "ShipDesignScout", 1 } }));
			QuestJobTests.Harness.Post(new OrderRecruitHero(empire.Index, "HeroPilotAurora", 0));
			QuestJobTests.Harness.Post(new OrderRecruitHero(empire.Index, "HeroAdministratorKell", 1));
		};
		// The pilot commands the first fleet and learns a skill; a mine is built on the home planet; then a law completes the fleet command quest.
		actions[2] = () =>
		{
			Hero pilot = empire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0];
			ColonizedPlanet planet = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.PlanetsColonized[0];
			QuestJobTests.Harness.Post(new OrderAssignHero(empire.Index, pilot, empire.GetAgency<DepartmentOfDefense>().Fleets[0]));
			QuestJobTests.Harness.Post(new OrderUnlockHeroSkill(empire.Index, pilot, Databases.GetDatabase<HeroSkillDefinition>(false).GetValue("HeroSkillQuickLearner"), 0));
			QuestJobTests.Harness.Post(new OrderQueueConstruction(empire.Index, planet.GUID, "PlanetImprovementDustMine", planet.GUID));
		};
		actions[3] = () => QuestJobTests.Harness.Post(new OrderActivateLaw(empire.Index, "LawFreeTrade"));
		// The scout is sent exploring, an orbital elevator is queued on the home planet, and a pirate mark is put on a minor empire's home system, as the mark cursor posts it.
		actions[9] = () =>
		{
			ColonizedPlanet planet = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.PlanetsColonized[0];
			QuestJobTests.Harness.Post(new OrderQueueConstruction(empire.Index, planet.GUID, "PlanetImprovementOrbitalElevator", planet.GUID));
			EntityActionDefinition mark = EntityActionDefinition.GetEntityActionDefinition(AttackSystemPirateDiplomaticAction.ActionDefinitionReference);
			StarSystemNode node = ((Game)Services.GetService<IGameService>().Game).EnumerableMinorEmpires.First().GetAgency<DepartmentOfTheInterior>().HomeSystem.Node;
			QuestJobTests.Harness.Post(new OrderEntityAction(empire.Index, mark, empire, mark.BuildEntityActionContext(empire, new object[] { node })));
			Fleet scout = empire.GetAgency<DepartmentOfDefense>().Fleets.Last();
			EntityActionDefinition explore = EntityActionDefinition.GetEntityActionDefinition(new StaticString("AutoExploreFleetAction"));
			QuestJobTests.Harness.Post(new OrderEntityAction(empire.Index, explore, scout, explore.BuildEntityActionContext(scout, new object[0])));
		};
		string saved = null;
		actions[10] = () =>
		{
			saved = SaveLoadTests.DescribeWhatThePlayerBuiltRecruitedAndBegan(Gui.PlayerEmpire);
			Gui.GuiService.DoQuickSave();
			Cyrotor.Unity.Framework.Application.Quit();
		};
		string log = QuestJobTests.Harness.Run(actions, 11);
		Assert.True(saved != null, log);
		// A new start of the game, which knows no save of its own, loads the last save from the save folder.
		Databases.Clear();
		string lastSave = null;
		List<string> loaded = new List<string>();
		actions.Clear();
		actions[0] = () =>
		{
			lastSave = MainMenuScreen.GetLastSave().SourceFileName;
			IEnumerator loading = Services.GetService<ITestAutomationService>().LoadLastSave();
			while (loading.MoveNext())
			{
			}
		};
		for (int turn = 10; turn <= 12; turn++)
		{
			actions[turn] = () => loaded.Add(SaveLoadTests.DescribeWhatThePlayerBuiltRecruitedAndBegan(Gui.PlayerEmpire));
		}
		log = QuestJobTests.Harness.Run(actions, 4);
		Assert.True(loaded.Count == 3, log);
		Assert.Equal(Path.Combine(GameApplication.CurrentGameSaveDirectory, "QuickSave.sav"), lastSave);
		Assert.Contains("PlanetImprovementDustMine", saved);
		Assert.Matches("heroes [0-9]+HeroPilotAurora skills HeroSkillQuickLearner@0 role [0-9]+,[0-9]+HeroAdministratorKell skills  role -", saved);
		Assert.Contains("QuestFleetCommand:Completed", saved);
		Assert.Matches("AutoExploreFleetAction#[0-9]+:Main@[0-9]+", saved);
		Assert.Matches("AttackSystemPirateDiplomaticAction#[0-9]+:Main@[0-9]+", saved);
		Assert.Matches("pending [0-9]+PlanetImprovementOrbitalElevator:[0-9.]+ mark on [0-9]+ for 4 turns councils [0-9:,]*[0-9]+:[1-9]", saved);
		Assert.Equal(saved, loaded[0]);
		// The game plays on: the scout explores on, the elevator is built on, the mark runs on, the completed quest is not begun again and the councils are elected again.
		Assert.NotEqual(Regex.Match(loaded[0], "scout@[0-9]+").Value, Regex.Match(loaded[2], "scout@[0-9]+").Value);
		Assert.True(int.Parse(Regex.Match(loaded[2], "OrbitalElevator:([0-9]+)").Groups[1].Value) > int.Parse(Regex.Match(loaded[0], "OrbitalElevator:([0-9]+)").Groups[1].Value), loaded[2]);
		Assert.Contains("for 2 turns", loaded[2]);
		Assert.Single(Regex.Matches(loaded[2], "QuestFleetCommand"));
		Assert.Contains("Process 'OrderApplyCouncilsElectionResult'", log.Substring(log.IndexOf("read: turn 10")));
		Assert.DoesNotContain("failed to load", log);
	}

	[Fact]
	public void AGameSavedAtWarAlliedUnderAForcedTruceAndHoldingAHillIsLoadedInANewStartWithItsDiplomacyAndMinigameAndPlaysOnAsTheGameNotSaved()
	{
		GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		Databases.Clear();
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		string saved = null;
		int savedTurn = -1;
		Action<int> step = turn =>
		{
			Empire us = Gui.PlayerEmpire;
			Game game = (Game)Services.GetService<IGameService>().Game;
			Empire them = game.Empires[3];
			WarInstance war;
			Services.GetService<IDiplomaticWarRepositoryService>().TryGetWarInstanceOpposingEmpires(us, them, out war);
			if (turn == 1)
			{
				// The three AI empires meet the player (cold war, as a sight of each other gives), then the AI's moves: the fourth empire settles its home, the second declares war on the player, the third allies with it as a signed alliance posts, and the fourth declares war too; the player recruits a hero.
				for (int index = 1; index < 4; index++)
				{
					QuestJobTests.Harness.Post(new OrderChangeDiplomaticRelationState(index, 0, DiplomaticRelationState.Names.Major.ColdWar, true));
				}
				EconomyJobTests.SuperColonize(them);
				QuestJobTests.Harness.Post(new OrderChangeDiplomaticRelationState(1, 0, DiplomaticRelationState.Names.Major.War, true));
				QuestJobTests.Harness.Post(new OrderChangeDiplomaticRelationState(2, 0, DiplomaticRelationState.Names.Major.Alliance, true));
				QuestJobTests.Harness.Post(new OrderChangeDiplomaticRelationState(3, 0, DiplomaticRelationState.Names.Major.War, true));
				QuestJobTests.Harness.Post(new OrderRecruitHero(us.Index, "HeroPilotAurora", 0));
			}
			else if (turn == 2)
			{
				// Troopships over their home (120 men outnumber its 40 defenders, with men left to land once the first waves have fallen).
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int> { { new StaticString("ShipDesignTroopship"), 6 } };
				QuestJobTests.Harness.Post(new OrderCreateFleetFromShipDesignName(us.Index, them.GetAgency<DepartmentOfTheInterior>().HomeSystem.NodePosition, designs));
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised += BattleTests.ChooseAsThePlayer;
			}
			else if (turn == 4)
			{
				// The troopships' ground battle button invades their home.
				Fleet troopships = us.GetAgency<DepartmentOfDefense>().Fleets.Last();
				ColonizedStarSystem home = them.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				EntityActionDefinition groundBattle = EntityActionDefinition.GetEntityActionDefinition(new StaticString("GroundBattleStarSystemAction"));
				QuestJobTests.Harness.Post(new OrderEntityAction(them.Index, groundBattle, home, groundBattle.BuildEntityActionContext(home, troopships)));
			}
			else if (war != null && war.ForceTruce == null && war.GetWarGroup(us.Index).WarExhaust != war.GetWarGroup(them.Index).WarExhaust)
			{
				// The battle's war points have set the war exhausts apart: the negotiation window forces a truce.
				Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaised -= BattleTests.ChooseAsThePlayer;
				NegotiationModalWindow window = DiplomacyJobTests.ClickTheirSector(them);
				window.SendMessage("OnForceTruceCb");
				Gui.GuiService.HideWindow(window);
			}
			else if (war != null && war.ForceTruce != null)
			{
				// The AI accepts; the player's hero takes command of the fleet on the hill.
				QuestJobTests.Harness.Post(new OrderAnswerForceTruce(war, ForceTruce.State.Accepted));
				QuestJobTests.Harness.Post(new OrderAssignHero(us.Index, us.GetAgency<DepartmentOfEducation>().ActiveHeroes[0], us.GetAgency<DepartmentOfDefense>().Fleets[0]));
			}
			else if (savedTurn < 0 && us.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(them).State.Name == DiplomaticRelationState.Names.Major.Truce)
			{
				savedTurn = turn;
				saved = SaveLoadTests.DescribeDiplomacyAndMinigames(us);
				Gui.GuiService.DoQuickSave();
				Cyrotor.Unity.Framework.Application.Quit();
			}
		};
		for (int turn = 1; turn < 16; turn++)
		{
			int current = turn;
			actions[turn] = () => step(current);
		}
		string log = QuestJobTests.Harness.Run(actions, 16, 4);
		Assert.True(saved != null, log);
		// A new start of the game loads the last save and plays on.
		Databases.Clear();
		Dictionary<int, string> loaded = new Dictionary<int, string>();
		Dictionary<int, float> theirMoney = new Dictionary<int, float>();
		actions.Clear();
		actions[0] = () => Steps.Run(Services.GetService<ITestAutomationService>().LoadLastSave());
		for (int turn = savedTurn; turn <= savedTurn + 2; turn++)
		{
			actions[turn] = () =>
			{
				Game game = (Game)Services.GetService<IGameService>().Game;
				loaded[game.Turn] = SaveLoadTests.DescribeDiplomacyAndMinigames(Gui.PlayerEmpire);
				theirMoney[game.Turn] = game.Empires[3].GetPropertyValue("EmpireMoney");
				if (loaded.Count == 3)
				{
					Cyrotor.Unity.Framework.Application.Quit();
				}
			};
		}
		log = QuestJobTests.Harness.Run(actions, 4, 4);
		Assert.True(loaded.Count == 3, log);
		Assert.Matches("^DiplomaticRelationStateWar/DiplomaticRelationStateWar [^,]*War[^,]*,DiplomaticRelationStateAlliance/DiplomaticRelationStateAlliance [^,]*Alliance[^,]*,DiplomaticRelationStateTruce/DiplomaticRelationStateTruce [^ ]* wars 1>0 tributes 3>0:[0-9.]+x2 minigames [1-9] quest InProgress$", saved);
		Assert.Equal(saved, loaded[savedTurn]);
		// As in the game not saved: the fourth empire pays the tributes left, the truce ends in cold war with the last, and the hero's fleet wins the hill at the saved turn's end.
		float tribute = float.Parse(Regex.Match(saved, "3>0:([0-9.]+)x").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
		Assert.Equal(tribute, theirMoney[savedTurn] - theirMoney[savedTurn + 1]);
		Assert.Equal(tribute, theirMoney[savedTurn + 1] - theirMoney[savedTurn + 2]);
		Assert.Matches("Truce .* wars 1>0 tributes 3>0:[0-9.]+x1 minigames [0-9] quest Completed$", loaded[savedTurn + 1]);
		Assert.Matches("Alliance[^,]*,DiplomaticRelationStateColdWar/DiplomaticRelationStateColdWar [^ ]* wars 1>0 tributes  minigames", loaded[savedTurn + 2]);
		Assert.DoesNotContain("Exception", log);
	}

	[Fact]
	public void AGameSavedWithFleetsAtTwoNodesAndAnAllianceIsContinuedWithEachFleetAtItsNodeMovedByTheFleetCursorAndTheAllianceLeftFromItsPanel()
	{
		GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		Databases.Clear();
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		string saved = null;
		int savedTurn = -1;
		NegotiationModalWindow negotiation = null;
		// The fleets screen opened from the starting fleet's docking slot: one of its two ships dragged out of the fleet list's lines makes a second fleet.
		actions[1] = () =>
		{
			Fleet fleet = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().Fleets[0];
			Services.GetService<Cyrotor.Unity.View.ICursorService>().Select(Services.GetService<IVisibleDockingSlotRepositoryService>().GetDockingSlotWithFleet(fleet));
			FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>(false);
			screen.FleetsManagementPanel.FleetLinesTable.GetChildren<FleetLine>(false)[0].SendMessage("OnToggleCb", null);
			screen.RefreshNow();
			List<ShipItem> items = screen.ShipsManagementPanel.GarrisonPanelsTable.GetChildren<GarrisonPanel>(false)[0].ShipTable.GetChildren<ShipItem>(false);
			items[1].SendMessage("OnSwitchCb", null);
			items[0].SendMessage("OnDragStartedCb", null);
			screen.FleetsManagementPanel.FleetLinesScrollView.AgeTransform.Width = 300f;
			screen.FleetsManagementPanel.FleetLinesScrollView.AgeTransform.Height = 200f;
			AgeManager.Instance.AgeCursor.ScreenPoint = new Vector2(10f, 150f);
			items[0].SendMessage("OnDragCompletedCb", null);
			Gui.GuiService.HideWindow(screen);
		};
		// The new fleet goes toward the other major until they meet; the negotiation window proposes an alliance, which the other major signs; then the game is saved from the in-game menu.
		Action step = () =>
		{
			Empire us = Gui.PlayerEmpire;
			Empire them = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			Fleet fleet = us.GetAgency<DepartmentOfDefense>().Fleets.Last();
			StaticString relation = us.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(them).State.Name;
			if (relation == DiplomaticRelationState.Names.Major.Unknown)
			{
				GameNode node = fleet.GetGameNode();
				GalaxyPosition theirs = them.GetAgency<DepartmentOfDefense>().Fleets[0].GalaxyPosition;
				SaveLoadTests.MoveWithTheFleetCursor(fleet, node.Links.Select(link => (link.ExtremityNode1 == node) ? link.ExtremityNode2 : link.ExtremityNode1).OrderBy(next => GalaxyPosition.Distance(next.GalaxyPosition, theirs)).First());
			}
			else if (negotiation == null)
			{
				negotiation = DiplomacyJobTests.ClickTheirSector(them);
				negotiation.AvailableTermsTable.GetChildren<TermLine>(false).Find(line => line.GuiTerm.Name == "AskAlliance").SendMessage("OnSelectTermCb", null);
				negotiation.SendMessage("OnProposeCb");
			}
			else if (relation != DiplomaticRelationState.Names.Major.Alliance)
			{
				// The other major's answer, which is the AI's to make.
				Gui.GuiService.HideWindow(negotiation);
				QuestJobTests.Harness.Post(new OrderChangeDiplomaticContractState(them.Index) { ContractGUID = negotiation.Contract.GUID, DiplomaticContractNewState = DiplomaticContractState.Signed, OptionIndex = 0 });
			}
			else if (saved == null)
			{
				saved = SaveLoadTests.DescribeFleetsSightAndAlliance(us);
				savedTurn = ((Game)Services.GetService<IGameService>().Game).Turn;
				MenuTests.OpenTheGameMenu().SaveItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
				MenuTests.OpenTheGameMenu().QuitItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
			}
		};
		for (int turn = 2; turn < 10; turn++)
		{
			actions[turn] = step;
		}
		string log = QuestJobTests.Harness.Run(actions, 10, 2, "-galaxysize", "Tiny");
		Assert.True(saved != null, log);
		// A new start told to continue loads that save; the fleet is sent to the other major's node by the fleet cursor and the alliance is left from its side panel.
		Databases.Clear();
		string loaded = null;
		string panel = null;
		string after = null;
		GameNode goal = null;
		actions.Clear();
		actions[savedTurn] = () =>
		{
			Empire us = Gui.PlayerEmpire;
			loaded = SaveLoadTests.DescribeFleetsSightAndAlliance(us);
			goal = ((Game)Services.GetService<IGameService>().Game).Empires[1].GetAgency<DepartmentOfDefense>().Fleets[0].GetGameNode();
			SaveLoadTests.MoveWithTheFleetCursor(us.GetAgency<DepartmentOfDefense>().Fleets.Last(), goal);
			DiplomacyScreen screen = DiplomacyJobTests.ToggleTheDiplomacyScreen();
			screen.RefreshNow();
			DiplomacyAllianceSidePanel sidePanel = Gui.GuiService.GetWindow<SidePanelsWindow>(true).GetComponentsInChildren<DiplomacyAllianceSidePanel>(true)[0];
			panel = sidePanel.Shown + " " + sidePanel.AllianceNameLabel.Text;
			sidePanel.SendMessage("OnLeaveAllianceCb");
			Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(false).SendMessage("OnValidateCb");
			DiplomacyJobTests.ToggleTheDiplomacyScreen();
		};
		actions[savedTurn + 1] = () => after = SaveLoadTests.DescribeFleetsSightAndAlliance(Gui.PlayerEmpire);
		log = QuestJobTests.Harness.Run(actions, 2, 2, "-galaxysize", "Tiny", "-continue");
		Assert.True(after != null, log);
		Assert.Matches("^fleets [0-9]+@([0-9]+) docked,[0-9]+@(?!\\1)[0-9]+ docked seen [^ ]*Unknown[^ ]* lanes [^ ]*Revealed[^ ]* alliance [0-9]+:[^:]+:0/1$", saved);
		Assert.Equal(saved, loaded);
		Assert.DoesNotContain("Error", log.Substring(log.IndexOf("read: turn")));
		Assert.Equal("True " + Regex.Match(saved, "alliance [0-9]+:([^:]+)").Groups[1].Value, panel);
		Assert.Matches("@" + goal.NodePosition.NodeIndex + " docked seen .* alliance -$", after);
	}

	// A probe sent from the mothership's launch button toward the nearest unknown system is flying when the in-game
	// menu saves the game; the menu's load plays on with the probe, which reaches that system.
	[Fact]
	public void AGameSavedWhileAProbeFliesLoadsAndTheProbeReachesTheSystemItWasSentTo()
	{
		GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		Databases.Clear();
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		GameNode target = null;
		List<string> probes = new List<string>();
		actions[1] = () =>
		{
			Empire empire = Gui.PlayerEmpire;
			Fleet mothership = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
			FleetsScreenTests.Action<FleetActionButtonInitiateLaunchProbe>(FleetsScreenTests.OpenTheFleetsScreen(mothership)).SendMessage("OnClickCb", null);
			target = ((Game)Services.GetService<IGameService>().Game).Galaxy.GameNodes.Where(node => node.Visibility.GetLayer(empire) == EntityVisibility.Layer.Unknown).OrderBy(node => GalaxyPosition.Distance(node.GalaxyPosition, mothership.GalaxyPosition)).First();
			Input.mousePosition = new Vector3(target.GalaxyPosition.X, target.GalaxyPosition.Y, 0f);
			HackingJobTests.Call(Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor as ProbeLaunchingCursor, "OnCursorClick", Cyrotor.Unity.View.MouseButton.Left, new Cyrotor.Unity.View.CursorTarget[0]);
			Gui.GuiService.GetWindow<EndTurnWindow>(false).StartCoroutine(SaveLoadTests.SaveAndLoadWhileTheProbeFlies(empire, probes));
		};
		actions[3] = () =>
		{
			Empire empire = Gui.PlayerEmpire;
			probes.Add(string.Join(",", empire.GetAgency<DepartmentOfDefense>().Probes.Select(probe => probe.GUID.ToString())) + " " + ((Game)Services.GetService<IGameService>().Game).Galaxy.GameNodes[target.NodePosition.NodeIndex].Exploration.GetState(empire));
		};
		string log = QuestJobTests.Harness.Run(actions, 3);
		Assert.True(probes.Count == 2, log);
		Assert.Matches("^[0-9]+ moving MoveToProbeAction:Main$", probes[0]);
		Assert.Equal(probes[0].Split(' ')[0] + " Revealed", probes[1]);
		Assert.DoesNotContain("Exception", log);
	}

	// At turn 1 the administrator's offer is taken, the administrator commands the first fleet and a law is voted: the fleet
	// command quest's notification is listed beside the pilots' offer when the in-game menu saves and loads the game. The
	// loaded game lists them, each opens, and the pilots' offer recruits through its window.
	[Fact]
	public void AGameSavedWithAHeroOfferAndAQuestsNotificationListedLoadsThemAndTheOfferRecruitsThroughItsWindow()
	{
		GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		Databases.Clear();
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		List<string> listed = new List<string>();
		List<bool> opened = new List<bool>();
		string heroes = null;
		actions[1] = () =>
		{
			QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroAdministratorKell", 1));
			Gui.GuiService.GetWindow<EndTurnWindow>(false).StartCoroutine(SaveLoadTests.CompleteTheFleetCommandThenSaveAndLoad(Gui.PlayerEmpire, listed));
			actions[1] = () =>
			{
				listed.Add(SaveLoadTests.ListTheNotifications());
				foreach (GuiNotification notification in Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().ToArray())
				{
					opened.Add(HeroJobTests.OpenFromItsItem(candidate => candidate == notification).NotificationWindow.Shown);
				}
				HeroRecruitmentNotificationWindow window = (HeroRecruitmentNotificationWindow)HeroJobTests.OpenFromItsItem(candidate => candidate is NotificationHeroRecruitment).NotificationWindow;
				HeroDetailedCard card = window.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>().First(candidate => candidate.GuiHero != null && candidate.GuiHero.Name == "HeroPilotVesper");
				card.SendMessage("OnSelectCB", card.gameObject);
				window.ValidateButton.Activate();
			};
		};
		actions[2] = () => heroes = string.Join(",", Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes.Select(hero => hero.Definition.Name));
		string log = QuestJobTests.Harness.Run(actions, 3);
		Assert.True(heroes != null && listed.Count == 2, log);
		Assert.Matches("NotificationHeroRecruitment [^,]*:HeroPilotAurora/HeroPilotVesper,NotificationHeroRecruited %NotificationHeroRecruitedTitle:,NotificationDeedCompleted [^,]*:QuestFleetCommand", listed[0]);
		Assert.Equal(listed[0], listed[1]);
		Assert.All(opened, Assert.True);
		Assert.Equal("HeroAdministratorKell,HeroPilotVesper", heroes);
	}

	// At turn 2 the negotiation window proposes an alliance to the other major, which signs it at turn 3; with the signature's
	// notification listed, the in-game menu saves the game and loads it. The loaded game's notification opens and is dismissed.
	[Fact]
	public void AGameSavedWithAnAlliancesSignatureNotificationListedLoadsItAndItOpensAndIsDismissed()
	{
		GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		Databases.Clear();
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		NegotiationModalWindow negotiation = null;
		List<string> listed = new List<string>();
		actions[1] = () => QuestJobTests.Harness.Post(new OrderChangeDiplomaticRelationState(1, 0, DiplomaticRelationState.Names.Major.ColdWar, true));
		actions[2] = () =>
		{
			negotiation = DiplomacyJobTests.ClickTheirSector(((Game)Services.GetService<IGameService>().Game).Empires[1]);
			negotiation.AvailableTermsTable.GetChildren<TermLine>(false).Find(line => line.GuiTerm.Name == "AskAlliance").SendMessage("OnSelectTermCb", null);
			negotiation.SendMessage("OnProposeCb");
			Gui.GuiService.HideWindow(negotiation);
		};
		actions[3] = () =>
		{
			// The other major's answer, which is the AI's to make.
			QuestJobTests.Harness.Post(new OrderChangeDiplomaticContractState(1) { ContractGUID = negotiation.Contract.GUID, DiplomaticContractNewState = DiplomaticContractState.Signed, OptionIndex = 0 });
			Gui.GuiService.GetWindow<EndTurnWindow>(false).StartCoroutine(SaveLoadTests.SaveAndLoadOnceListed<NotificationDiplomaticContractStateChange>(listed));
			actions[3] = () =>
			{
				GuiNotification notification = HeroJobTests.OpenFromItsItem(candidate => candidate is NotificationDiplomaticContractStateChange);
				listed.Add(notification.GetType().Name + " " + notification.NotificationWindow.Shown);
				notification.NotificationWindow.SendMessage("OnDismissCb", null);
				listed.Add(SaveLoadTests.ListTheNotifications());
			};
		};
		string log = QuestJobTests.Harness.Run(actions, 4);
		Assert.True(listed.Count == 3, log);
		Assert.Contains("NotificationDiplomaticContractStateChange", listed[0]);
		Assert.Equal("NotificationDiplomaticContractStateChange True", listed[1]);
		Assert.DoesNotContain("NotificationDiplomaticContractStateChange", listed[2]);
		Assert.DoesNotContain("Exception", log);
	}

	// The turn waits until a notification of the type is listed; then the in-game menu saves the game and loads it.
	private static IEnumerator SaveAndLoadOnceListed<T>(List<string> listed) where T : GuiNotification
	{
		Func<bool, bool> waiting = silent => false;
		Services.GetService<IEndTurnService>().RegisterValidator(waiting);
		while (!Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Exists(notification => notification is T))
		{
			yield return null;
		}
		Services.GetService<IEndTurnService>().UnregisterValidator(waiting);
		listed.Add(SaveLoadTests.ListTheNotifications());
		MenuTests.OpenTheGameMenu().SaveItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
		MenuTests.OpenTheGameMenu().LoadItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
	}

	// At turn 2 the hero gauges hold a turn's points and list no offer when the in-game menu saves the game and loads it:
	// the loaded game goes through turn 2's beginning again, and its gauges and listed offers are still the saved ones.
	[Fact]
	public void AGameSavedAtTurnTwoLoadsWithTheHeroGaugesPointsAndOffersItHad()
	{
		GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		Databases.Clear();
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		List<string> gauges = new List<string>();
		Action describe = () => gauges.Add(string.Join("/", Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().HeroUnlockGauges.Select(gauge => gauge.Points)) + " offers " + string.Join(",", SaveLoadTests.ListTheNotifications().Split(',').Where(item => item.StartsWith("NotificationHeroRecruitment"))));
		actions[2] = () =>
		{
			describe();
			actions[2] = describe;
			MenuTests.OpenTheGameMenu().SaveItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
			MenuTests.OpenTheGameMenu().LoadItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
		};
		string log = QuestJobTests.Harness.Run(actions, 3);
		Assert.True(gauges.Count == 2, log);
		Assert.Equal("20/20 offers ", gauges[0]);
		Assert.Equal(gauges[0], gauges[1]);
	}

	// The turn waits until the quest's notification is listed; then the in-game menu saves the game and loads it.
	private static IEnumerator CompleteTheFleetCommandThenSaveAndLoad(Empire empire, List<string> listed)
	{
		Func<bool, bool> waiting = silent => false;
		Services.GetService<IEndTurnService>().RegisterValidator(waiting);
		while (empire.GetAgency<DepartmentOfEducation>().ActiveHeroes.Count == 0)
		{
			yield return null;
		}
		QuestJobTests.Harness.Post(new OrderAssignHero(empire.Index, empire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0], empire.GetAgency<DepartmentOfDefense>().Fleets[0]));
		QuestJobTests.Harness.Post(new OrderActivateLaw(empire.Index, "LawFreeTrade"));
		while (!Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Exists(notification => notification is NotificationDeedCompleted))
		{
			yield return null;
		}
		Services.GetService<IEndTurnService>().UnregisterValidator(waiting);
		listed.Add(SaveLoadTests.ListTheNotifications());
		MenuTests.OpenTheGameMenu().SaveItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
		MenuTests.OpenTheGameMenu().LoadItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
	}

	// The notifications the game's list shows: each one's type and title, and the heroes it offers or the quest it tells of.
	private static string ListTheNotifications()
	{
		NotificationItemsWindow items = Gui.GuiService.GetWindow<NotificationItemsWindow>(false);
		items.RefreshNow();
		return string.Join(",", items.NotificationItemsTable.GetChildren<NotificationItem>(true).Where(item => item.AgeTransform.Visible).Select(item => item.GuiNotification.GetType().Name + " " + item.GuiNotification.GetTitle() + ":" + ((item.GuiNotification is NotificationHeroRecruitment) ? string.Join("/", ((NotificationHeroRecruitment)item.GuiNotification).Choice.HeroDefinitionReferences) : (item.GuiNotification is NotificationQuest) ? ((NotificationQuest)item.GuiNotification).Quest.QuestDefinition.Name.ToString() : string.Empty)));
	}

	// The turn waits while the probe flies; once it has left the mothership, the in-game menu saves the game and loads it.
	private static IEnumerator SaveAndLoadWhileTheProbeFlies(Empire empire, List<string> probes)
	{
		DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
		Func<bool, bool> flying = silent => false;
		Services.GetService<IEndTurnService>().RegisterValidator(flying);
		while (defense.Probes.Count == 0 || defense.Probes[0].GalaxyPosition == defense.Fleets[0].GalaxyPosition)
		{
			yield return null;
		}
		probes.Add(defense.Probes[0].GUID + " " + (defense.Probes[0].IsMoving ? "moving " : string.Empty) + string.Join(",", empire.GetAgency<DepartmentOfLabour>().GetEntityActionsByType<MoveToProbeAction>().Select(action => action.GetType().Name + ":" + action.State)));
		Services.GetService<IEndTurnService>().UnregisterValidator(flying);
		MenuTests.OpenTheGameMenu().SaveItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
		MenuTests.OpenTheGameMenu().LoadItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
	}

	// As a click on the fleet's docking slot, then the fleet cursor's right click on the node.
	private static void MoveWithTheFleetCursor(Fleet fleet, GameNode node)
	{
		Cyrotor.Unity.View.ICursorService cursors = Services.GetService<Cyrotor.Unity.View.ICursorService>();
		cursors.Select(Services.GetService<IVisibleDockingSlotRepositoryService>().GetDockingSlotWithFleet(fleet));
		GameObject nodeObject;
		Services.GetService<IGalaxyEntityFactoryService>().TryGetValue(node.GUID, out nodeObject);
		object[] click = new object[] { Cyrotor.Unity.View.MouseButton.Right, new Cyrotor.Unity.View.CursorTarget[] { nodeObject.GetComponent<Cyrotor.Unity.View.CursorTarget>() } };
		foreach (string handler in new string[] { "OnCursorDown", "OnCursorUp" })
		{
			typeof(GalaxyGarrisonCursor).GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(cursors.CurrentCursor, click);
		}
		Gui.GuiService.HideWindow(Gui.GuiService.GetWindow<FleetsScreen>(false));
	}

	// The player's fleets (node, docked there), the nodes it sees (visibility, exploration and the empire whose system influences it), the lanes it has explored and its alliance (GUID, name, members).
	private static string DescribeFleetsSightAndAlliance(Empire us)
	{
		Game game = (Game)Services.GetService<IGameService>().Game;
		string text = "fleets " + string.Join(",", us.GetAgency<DepartmentOfDefense>().Fleets.Select(fleet => fleet.GUID + "@" + fleet.Position.NodePosition.NodeIndex + (game.Galaxy.GetGameNode(fleet.NodePosition).DockedEntities.Contains(fleet) ? " docked" : string.Empty)));
		text += " seen " + string.Join(",", game.Galaxy.GameNodes.Select(node => node.Visibility.GetLayer(us) + ":" + node.Exploration[us] + ":" + ((node.SystemWhichInfluences != null) ? node.SystemWhichInfluences.Empire.Index : -1)));
		text += " lanes " + string.Join(",", game.Galaxy.Links.Select(link => link.Exploration[us]));
		Alliance alliance = Services.GetService<IAllianceRepositoryService>().FindAllianceOf(us);
		return text + " alliance " + ((alliance != null) ? alliance.GUID + ":" + alliance.LocalizedName + ":" + string.Join("/", alliance.Select(member => member.Empire.Index)) : "-");
	}

	// The player's relations with the three other majors (and theirs toward it) with its abilities, the wars (attacker>defender), the tributes (provider>receiver:amount x turns left), the minigames and the player's hill quest.
	private static string DescribeDiplomacyAndMinigames(Empire us)
	{
		Game game = (Game)Services.GetService<IGameService>().Game;
		string text = string.Join(",", game.Empires.Skip(1).Take(3).Select(them => us.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(them).State.Name + "/" + them.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(us).State.Name + " " + string.Join("/", us.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(them).DiplomaticAbilities.Select(ability => ability.Name))));
		text += " wars " + string.Join(",", Services.GetService<IDiplomaticWarRepositoryService>().Select(war => war.AttackerGroup.WarEmpires[0].EmpireIndex + ">" + war.DefenderGroup.WarEmpires[0].EmpireIndex));
		text += " tributes " + string.Join(",", Services.GetService<IDiplomaticTributeService>().EnumerateDiplomaticTributes(null).Select(tribute => tribute.EmpireWhichProvides.Index + ">" + tribute.EmpireWhichReceives.Index + ":" + tribute.ResourceAmountPerTurn + "x" + tribute.RemainingDuration));
		text += " minigames " + Services.GetService<IMinigamesManagementService>().ActiveMinigames.Count;
		return text + " quest " + string.Join(",", Services.GetService<IQuestRepositoryService>().AsEnumerable(us.Index).Where(quest => quest.QuestDefinition.Name == "QuestHoldTheHill").Select(quest => quest.State));
	}

	// The player's planet improvements, heroes (skills and role), quests, entity actions, pending constructions, pirate mark, councils and scout.
	private static string DescribeWhatThePlayerBuiltRecruitedAndBegan(Empire empire)
	{
		ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
		string text = "improvements " + string.Join(",", home.PlanetsColonized.SelectMany(planet => planet.PlanetImprovements).Select(improvement => improvement.GUID + improvement.PlanetImprovementDefinition.Name));
		text += " heroes " + string.Join(",", empire.GetAgency<DepartmentOfEducation>().ActiveHeroes.Select(hero => hero.GUID + hero.Definition.Name + " skills " + string.Join("/", hero.UnlockedSkills.Select(skill => skill.Definition.Name + "@" + skill.Level)) + " role " + ((hero.Role != null) ? hero.Role.Assignation.GUID.ToString() : "-")));
		text += " quests " + string.Join(",", Services.GetService<IQuestRepositoryService>().AsEnumerable(empire.Index).Select(quest => quest.QuestDefinition.Name + ":" + quest.State));
		text += " actions " + string.Join(",", empire.GetAgency<DepartmentOfLabour>().GetEntityActionsByType<EntityAction>().Select(action => action.GetType().Name + "#" + action.Id + ":" + action.State + "@" + action.Initiator.GUID));
		text += " pending " + string.Join(",", empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(home).PendingConstructions.Select(construction => construction.GUID + construction.ConstructibleElement.Name + ":" + construction.CurrentStocks.Sum(stock => stock.Stock)));
		AttackSystemPirateDiplomaticAction mark = Services.GetService<IPiratesManagementService>().GetActivePirateMark(empire.Index);
		text += " mark " + ((mark != null && mark.TargetNode.ActivePirateMark == mark) ? "on " + mark.TargetNode.NodePosition.NodeIndex + " for " + mark.RemainingTurns + " turns" : "-");
		text += " councils " + string.Join(",", empire.GetAgency<DepartmentOfDomesticAffairs>().Councils.Select(council => council.Owner.GUID + ":" + council.representatives.Count));
		Fleet scout = empire.GetAgency<DepartmentOfDefense>().Fleets.Last();
		return text + " scout@" + scout.NodePosition.NodeIndex;
	}

	// Each empire's ship designs and fleets with their names and docking, and the definitions of its planets' populations.
	private static string DescribeDesignsAndPopulations(Game game)
	{
		string text = string.Empty;
		foreach (Empire empire in game.Empires)
		{
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
			text += "; " + empire.Name + " designs " + string.Join(",", defense.AvailableShipDesigns.Select(design => design.GUID + design.DefaultName + design.Hull.Name + ":" + design.BuildModuleList().Count));
			text += " fleets " + string.Join(",", defense.Fleets.Select(fleet => fleet.LocalizedName + ":" + fleet.ShipsCount + (game.Galaxy.GetGameNode(fleet.NodePosition).DockedEntities.Contains(fleet) ? " docked" : string.Empty)));
			text += " populations " + string.Join(",", interior.ColonizedStarSystems.SelectMany(system => system.PlanetsColonized).SelectMany(planet => planet.PopulationsByAffinity.Values).Select(population => population.Affinity + ":" + population.PopulationDefinition.Name));
		}
		return text;
	}

	// The turn; each empire's faction, fleets (node and ships), stocks, researches, home system and colonized systems (node, owner, state, planets and their population); each star system's planets.
	private static string Describe(Game game)
	{
		string text = "turn " + game.Turn;
		foreach (Empire empire in game.Empires)
		{
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
			text += "; " + empire.Name + " " + empire.Faction.Name + " fleets " + ((defense != null) ? string.Join(",", defense.Fleets.Select(fleet => fleet.GUID + "@" + fleet.NodePosition.NodeIndex + "x" + fleet.ShipsCount)) : string.Empty);
			text += " researched " + ((science != null) ? string.Join(",", Databases.GetDatabase<TechnologyDefinition>().Where(technology => science.IsResearched(technology.Name)).Select(technology => technology.Name)) : string.Empty);
			if (science != null)
			{
				text += " in progress " + string.Join(",", science.ResearchesInProgress.Select(research => research.ConstructibleElement.Name + ":" + string.Join("/", research.CurrentStocks.Select(stock => stock.Stock))));
				text += " queued " + string.Join(",", science.ResearchQueue.PendingConstructions.Select(research => research.GUID + research.ConstructibleElement.Name));
			}
			text += " money " + empire.GetPropertyValue(SimulationProperties.Empire.EmpireMoney) + " research " + empire.GetPropertyValue(SimulationProperties.Empire.EmpireResearchStock);
			DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
			if (interior != null)
			{
				text += " home " + ((interior.HomeSystemNode != null) ? interior.HomeSystemNode.NodePosition.NodeIndex.ToString() : "-") + " systems " + string.Join(",", interior.ColonizedStarSystems.Select(system => system.GUID + "@" + system.NodePosition.NodeIndex + ":" + system.EmpireIndex + ":" + system.State + ":" + string.Join("/", system.PlanetsColonized.Select(planet => planet.GUID + "pop" + planet.PopulationCount))));
			}
		}
		foreach (GameNode gameNode in game.Galaxy.GameNodes)
		{
			StarSystemNode starSystemNode = gameNode as StarSystemNode;
			text += "; " + gameNode.GetType().Name + ((starSystemNode != null && starSystemNode.Planets != null) ? " planets " + starSystemNode.Planets.Count : string.Empty);
		}
		return text;
	}
}
