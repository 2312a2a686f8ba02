using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;

/// <summary>
/// Makes the new game of a hosting session: the game's data, one major empire a lobby slot, the
/// game's ancillaries (its repositories and managers) bound, loaded and ignited, and the game made
/// current for the server and the client of this process.
/// </summary>
public static class GameLauncher
{
	public const string FactionsFileName = "Factions.xml";

	public const string SimulationDescriptorsFileName = "SimulationDescriptors.xml";

	public const string HackingProgramsFileName = "HackingPrograms.xml";

	public const string HackingOperationOutcomesFileName = "HackingOperationOutcomes.xml";

	private const string ClassEmpireDescriptorName = "ClassEmpire";

	private const string LesserFactionName = "FactionMinorLessers";

	private const int StarSystemsPerEmpire = 3;

	private const float GalaxyRadius = 100f;

	// An ancillary still waiting after this many frames is reported and left behind.
	private const int MaximumFramesPerStep = 300;

	/// <summary>
	/// The object the game's object is put under, so that the engine runs its components.
	/// </summary>
	public static Transform Parent { get; set; }

	/// <summary>
	/// The folder of the game's data files, where the engine says its data lies.
	/// </summary>
	public static string DataDirectory
	{
		get
		{
			return UnityEngine.Application.streamingAssetsPath;
		}
	}

	public static IEnumerator LaunchNewGame(Session session)
	{
		Database<Faction> factions = Databases.GetOrCreateDatabase<Faction>();
		if (factions.Count == 0)
		{
			string path = Path.Combine(GameLauncher.DataDirectory, GameLauncher.FactionsFileName);
			int count = factions.LoadXmlFile(path, typeof(MajorFaction), typeof(Faction));
			Diagnostics.Log("{0} faction(s) loaded from '{1}'.", count, path);
		}
		GameLauncher.LoadDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(GameLauncher.SimulationDescriptorsFileName);
		GameLauncher.LoadDatabase<HackingProgramDefinition>(GameLauncher.HackingProgramsFileName, typeof(OffenseHackingProgramDefinition), typeof(DefenseHackingProgramDefinition));
		GameLauncher.LoadDatabase<HackingOperationOutcomeDefinition>(GameLauncher.HackingOperationOutcomesFileName);
		GameLauncher.LoadDatabase<Droplist>("Droplists.xml");
		GameLauncher.LoadDatabase<QuestTriggeringMutualExclusionDefinition>("QuestTriggeringMutualExclusions.xml");
		GameLauncher.LoadDatabase<QuestTriggeringProbabilityDefinition>("QuestTriggeringProbabilities.xml");
		GameLauncher.LoadDatabase<TutorialDefinition>("Tutorials.xml");
		GameLauncher.LoadDatabase<QuestDefinition>("Quests.xml");
		GameLauncher.LoadDatabase<Cyrotor.Unity.Gui.GuiElement>("GuiElements.xml", typeof(FleetsScreenGuiElement));
		GameLauncher.LoadDatabase<PopulationDefinition>("Populations.xml");
		GameLauncher.LoadDatabase<TraitorBonusThresholdDefinition>("TraitorBonusThresholds.xml");
		GameLauncher.LoadDatabase<ContextualDiplomaticTermDefinition>("ContextualDiplomaticTerms.xml");
		GameLauncher.LoadDatabase<ManpowerUpgradeDefinition>("ManpowerUpgrades.xml");
		GameLauncher.LoadDatabase<PopulationLossResourceGainDefinition>("PopulationLossResourceGains.xml");
		GameLauncher.LoadDatabase<FleetNameMappingDefinition>("FleetNameMappings.xml");
		GameLauncher.LoadDatabase<HappinessStatusSetDefinition>("HappinessStatusSets.xml");
		GameLauncher.LoadDatabase<RecipeSlotDefinition>("RecipeSlots.xml");
		GameLauncher.LoadDatabase<RecipeSpecialEffectDefinition>("RecipeSpecialEffects.xml");
		GameLauncher.LoadDatabase<RecipeIngredientDefinition>("RecipeIngredients.xml");
		GameLauncher.LoadDatabase<ResourceDefinition>("Resources.xml");
		GameLauncher.LoadDatabase<ShipConditionalConstructionEffectDefinition>("ShipConditionalConstructionEffects.xml");
		GameLauncher.LoadDatabase<ShipRoleDefinition>("ShipRoles.xml");
		GameLauncher.LoadDatabase<HullDefinition>("Hulls.xml");
		GameLauncher.LoadDatabase<ShipDesignLayoutDefinition>("ShipDesignLayouts.xml");
		GameLauncher.LoadDatabase<ModuleDefinition>("Modules.xml");
		GameLauncher.LoadDatabase<ShipDesignDefinition>("ShipDesigns.xml");
		GameLauncher.LoadDatabase<EntityActionDefinition>("EntityActions.xml", typeof(GoToFleetActionDefinition), typeof(MoveToFleetActionDefinition), typeof(AutoExploreFleetActionDefinition), typeof(ColonizeFleetActionDefinition), typeof(SuperColonizeFleetActionDefinition), typeof(AttackFleetActionDefinition), typeof(GroundBattleStarSystemActionDefinition));
		GameLauncher.LoadDatabase<TechnologyDefinition>("Technologies.xml");
		GameLauncher.LoadDatabase<LawDefinition>("Laws.xml");
		GameLauncher.LoadDatabase<ResourceConverterDefinition>("ResourceConverters.xml");
		GameLauncher.LoadDatabase<PlanetReserveDefinition>("PlanetReserves.xml");
		GameLauncher.LoadDatabase<PoliticsDefinition>("Politics.xml");
		GameLauncher.LoadDatabase<ElectionActionDefinition>("ElectionActions.xml");
		GameLauncher.LoadDatabase<GuiResourcePropertySet>("GuiResourcePropertySets.xml");
		GameLauncher.LoadDatabase<PropertyFilteringRuleDefinition>("PropertyFilteringRules.xml");
		List<MajorFaction> majorFactions = new List<MajorFaction>();
		foreach (Faction faction in factions)
		{
			MajorFaction majorFaction = faction as MajorFaction;
			if (majorFaction != null && !majorFaction.IsHidden)
			{
				majorFactions.Add(majorFaction);
			}
		}
		if (majorFactions.Count == 0)
		{
			throw new InvalidOperationException("The game's data holds no major faction to play.");
		}
		GameEntityRepositoryService gameEntityRepositoryService = new GameEntityRepositoryService();
		Services.AddService<IGameEntityRepositoryService>(gameEntityRepositoryService);
		Game game = new Game();
		game.Turn = 0;
		game.Academy = new Academy();
		for (int index = 0; index < session.Count; index++)
		{
			LobbySlot slot = session[index];
			MajorFaction faction = null;
			if (!StaticString.IsNullOrEmpty(slot.FactionName))
			{
				faction = factions.GetValue(slot.FactionName, null) as MajorFaction;
			}
			if (faction == null)
			{
				faction = majorFactions[index % majorFactions.Count];
			}
			MajorEmpire empire = new MajorEmpire(gameEntityRepositoryService.GenerateGUID(), new StaticString("Empire#" + index), faction, slot.ColorIndex);
			game.AddEmpire(empire);
		}
		// The pirates play beside the major empires, after them.
		Faction pirateFaction = factions.GetValue(Faction.PirateFaction, null);
		if (pirateFaction != null)
		{
			game.AddEmpire(new PirateEmpire(gameEntityRepositoryService.GenerateGUID(), new StaticString("Pirates"), pirateFaction, session.Count));
		}
		// The lesser empire holds the galaxy's minor peoples (QuestManager takes the first one).
		Faction lesserFaction = factions.GetValue(GameLauncher.LesserFactionName, null);
		if (lesserFaction != null)
		{
			game.AddEmpire(new LesserEmpire(gameEntityRepositoryService.GenerateGUID(), new StaticString("Lessers"), lesserFaction, session.Count + 1));
		}
		game.Galaxy = GameLauncher.CreateGalaxy(gameEntityRepositoryService, game.Empires.Length);
		GameObject gameObject = new GameObject("Game");
		if (GameLauncher.Parent != null)
		{
			gameObject.transform.parent = GameLauncher.Parent;
		}
		List<GameAncillary> ancillaries = new List<GameAncillary>();
		foreach (Type type in typeof(GameAncillary).Assembly.GetTypes())
		{
			if (!type.IsAbstract && typeof(GameAncillary).IsAssignableFrom(type))
			{
				ancillaries.Add((GameAncillary)gameObject.AddComponent(type));
			}
		}
		IServiceContainer serviceContainer = Services.ServiceContainer;
		yield return GameLauncher.RunAll("BindServices", ancillaries, ancillary => ancillary.BindServices(serviceContainer));
		// The nodes reach the game and the services the ancillaries have bound.
		GameService gameService = Services.GetService<IGameService>() as GameService;
		if (gameService != null)
		{
			gameService.AllocateGame(game);
		}
		List<Empire> empires = new List<Empire>(game.Empires);
		// Every empire is of the empire class: its base properties come from that descriptor.
		SimulationDescriptor classEmpire = Databases.GetDatabase<SimulationDescriptor>(false).GetValue(GameLauncher.ClassEmpireDescriptorName);
		foreach (Empire empire in empires)
		{
			if (classEmpire != null)
			{
				empire.AddDescriptor(classEmpire, false);
			}
		}
		// Each empire creates its departments and they initialize.
		yield return GameLauncher.RunAll("Initialize", empires, empire => empire.Initialize());
		game.Galaxy.Load();
		yield return GameLauncher.RunAll("OnGalaxyLoaded", ancillaries, ancillary => ancillary.OnGalaxyLoaded(game.Galaxy));
		// Ignited ancillaries hold the services their Load and LoadGame use (QuestManager).
		yield return GameLauncher.RunAll("Ignite", ancillaries, ancillary => ancillary.Ignite(serviceContainer));
		// A new game loads from no archive: the ancillaries set up their empty state.
		yield return GameLauncher.RunAll("Load", ancillaries, ancillary => ancillary.Load(null));
		yield return GameLauncher.RunAll("Load", empires, empire => empire.Load());
		yield return GameLauncher.RunAll("LoadGame", ancillaries, ancillary => ancillary.LoadGame(game));
		yield return GameLauncher.RunAll("LoadGame", empires, empire => empire.LoadGame(game));
		// The local player controls the empire of the human slot.
		IPlayerControllerRepositoryControl playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		for (int index = 0; index < session.Count && playerControllerRepository != null; index++)
		{
			if (session[index].IsHuman)
			{
				playerControllerRepository.SetActivePlayerController(playerControllerRepository.GetPlayerControllerById(game.Empires[index].Name.ToString()));
				break;
			}
		}
		if (gameService != null)
		{
			gameService.SetGame(game);
		}
		GameServer gameServer = session.GameServer as GameServer;
		if (gameServer != null)
		{
			gameServer.Game = game;
		}
		GameClient gameClient = session.GameClient as GameClient;
		if (gameClient != null)
		{
			gameClient.Game = game;
		}
		Diagnostics.Log("New game launched: {0} empire(s), {1} ancillaries.", game.Empires.Length, ancillaries.Count);
	}

	private static void LoadDatabase<T>(string fileName, params Type[] elementTypes)
	{
		Database<T> database = Databases.GetOrCreateDatabase<T>();
		if (database.Count == 0)
		{
			string path = Path.Combine(GameLauncher.DataDirectory, fileName);
			int count = database.LoadXmlFile(path, elementTypes);
			Diagnostics.Log("{0} {1}(s) loaded from '{2}'.", count, typeof(T).Name, path);
		}
	}

	// A small galaxy with no planets yet: a few star systems an empire in one constellation, each
	// linked to the next around a ring; the empires start evenly spread around it.
	private static Galaxy CreateGalaxy(GameEntityRepositoryService gameEntityRepositoryService, int empireCount)
	{
		int count = Math.Max(2, empireCount * GameLauncher.StarSystemsPerEmpire);
		Constellation constellation = new Constellation(gameEntityRepositoryService.GenerateGUID(), new StaticString("Constellation#0"));
		GameNode[] gameNodes = new GameNode[count];
		for (int index = 0; index < count; index++)
		{
			float angle = 2f * Mathf.PI * index / count;
			Vector3 position = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * GameLauncher.GalaxyRadius;
			gameNodes[index] = new StarSystemNode(gameEntityRepositoryService.GenerateGUID(), new NodePosition(index), position, 1f, new StaticString("StarSystem#" + index), constellation, null);
		}
		List<Link> links = new List<Link>();
		for (int index = 0; index < count; index++)
		{
			links.Add(new Link(gameEntityRepositoryService.GenerateGUID(), gameNodes[index], gameNodes[(index + 1) % count]));
		}
		NodePosition[] startingPositions = new NodePosition[empireCount];
		for (int index = 0; index < empireCount; index++)
		{
			startingPositions[index] = new NodePosition(index * count / Math.Max(1, empireCount));
		}
		Galaxy galaxy = new Galaxy(0, empireCount, gameNodes, links, startingPositions);
		foreach (GameNode gameNode in gameNodes)
		{
			gameNode.Initialize(galaxy);
		}
		galaxy.Size = new Vector3(2f * GameLauncher.GalaxyRadius, 0f, 2f * GameLauncher.GalaxyRadius);
		return galaxy;
	}

	// Runs one step of every ancillary (or empire) side by side, a frame at a time.
	private static IEnumerator RunAll<T>(string step, List<T> ancillaries, Func<T, IEnumerator> start)
	{
		Dictionary<T, Cyrotor.Coroutine> running = new Dictionary<T, Cyrotor.Coroutine>();
		foreach (T ancillary in ancillaries)
		{
			T owner = ancillary;
			running.Add(ancillary, Cyrotor.Coroutine.StartCoroutine(start(ancillary), (sender, e) => Diagnostics.LogError("{0}.{1}: {2}", owner.GetType().Name, step, e.Exception)));
		}
		for (int frame = 0; running.Count > 0; frame++)
		{
			foreach (T ancillary in new List<T>(running.Keys))
			{
				Cyrotor.Coroutine coroutine = running[ancillary];
				coroutine.Run();
				if (coroutine.IsFinished)
				{
					running.Remove(ancillary);
				}
			}
			if (running.Count == 0)
			{
				break;
			}
			if (frame >= GameLauncher.MaximumFramesPerStep)
			{
				foreach (T ancillary in running.Keys)
				{
					Diagnostics.LogWarning("{0}.{1} still waits (for a service nobody registered?); going on without it.", ancillary.GetType().Name, step);
				}
				break;
			}
			yield return null;
		}
	}
}
