using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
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

	public const string RegistryFileName = "Registry.xml";

	public const string GameSettingsFileName = "GameSettings.xml";

	private const string StarSystemsPerEmpireKey = "StarSystemsPerEmpire";

	private const int DefaultStarSystemsPerEmpire = 3;

	private const int MinimumPlanetsPerStarSystem = 1;

	private const int MaximumPlanetsPerStarSystem = 3;

	private static readonly StaticString PlanetTypeDescriptorType = new StaticString("PlanetType");

	private static readonly StaticString PlanetSizeDescriptorType = new StaticString("PlanetSize");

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
		Database<Faction> factions = GameLauncher.LoadFactions();
		GameLauncher.LoadDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(GameLauncher.SimulationDescriptorsFileName);
		GameLauncher.LoadDatabase<HackingProgramDefinition>(GameLauncher.HackingProgramsFileName, typeof(OffenseHackingProgramDefinition), typeof(DefenseHackingProgramDefinition));
		GameLauncher.LoadDatabase<HackingOperationOutcomeDefinition>(GameLauncher.HackingOperationOutcomesFileName, typeof(HackingOperationOutcomeDefinition), typeof(HackingOperationOutcomeMinorRelationTemporaryEffectDefinition));
		GameLauncher.LoadDatabase<Droplist>("Droplists.xml");
		GameLauncher.LoadDatabase<QuestTriggeringMutualExclusionDefinition>("QuestTriggeringMutualExclusions.xml");
		GameLauncher.LoadDatabase<QuestTriggeringProbabilityDefinition>("QuestTriggeringProbabilities.xml");
		GameLauncher.LoadDatabase<TutorialDefinition>("Tutorials.xml");
		GameLauncher.LoadDatabase<QuestDefinition>("Quests.xml");
		GameLauncher.LoadDatabase<LoadingTipGuiElement>("LoadingTips.xml");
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
		GameLauncher.LoadDatabase<ResourceDefinition>("Resources.xml", typeof(LuxuryResourceDefinition));
		GameLauncher.LoadDatabase<ShipConditionalConstructionEffectDefinition>("ShipConditionalConstructionEffects.xml");
		GameLauncher.LoadDatabase<ShipRoleDefinition>("ShipRoles.xml");
		GameLauncher.LoadDatabase<HullDefinition>("Hulls.xml");
		GameLauncher.LoadDatabase<ShipDesignLayoutDefinition>("ShipDesignLayouts.xml");
		GameLauncher.LoadDatabase<ModuleDefinition>("Modules.xml");
		GameLauncher.LoadDatabase<ShipDesignDefinition>("ShipDesigns.xml");
		GameLauncher.LoadDatabase<EntityActionDefinition>("EntityActions.xml", typeof(GoToFleetActionDefinition), typeof(MoveToFleetActionDefinition), typeof(AutoExploreFleetActionDefinition), typeof(ColonizeFleetActionDefinition), typeof(SuperColonizeFleetActionDefinition), typeof(DecolonizeGhostActionDefinition), typeof(AttackFleetActionDefinition), typeof(GroundBattleStarSystemActionDefinition), typeof(SiegeStarSystemActionDefinition), typeof(LockInGarrisonShipActionDefinition), typeof(SpecializeJuggernautCitadelShipActionDefinition), typeof(EmpireDiplomaticActionDefinition), typeof(TransferResourcesPirateDiplomaticActionDefinition), typeof(AttackSystemPirateDiplomaticActionDefinition), typeof(ExpeditionFleetActionDefinition), typeof(DestroyPlanetFleetActionDefinition), typeof(LaunchMiningProbeFleetActionDefinition), typeof(InitiateTerraformationEmpireActionFleetActionDefinition), typeof(InitiateRestorationEmpireActionFleetActionDefinition), typeof(InitiateAnomalyReductionEmpireActionFleetActionDefinition), typeof(DecolonizeStarSystemActionDefinition), typeof(ReclaimMothershipFleetActionDefinition), typeof(LaunchProbeFleetActionDefinition), typeof(LaunchDetectionProbeFleetActionDefinition), typeof(MoveToProbeActionDefinition), typeof(AutomatedDeliveryFleetActionDefinition));
		GameLauncher.LoadDatabase<TechnologyDefinition>("Technologies.xml");
		GameLauncher.LoadDatabase<LawDefinition>("Laws.xml");
		GameLauncher.LoadDatabase<ResourceConverterDefinition>("ResourceConverters.xml");
		GameLauncher.LoadDatabase<PlanetReserveDefinition>("PlanetReserves.xml");
		GameLauncher.LoadDatabase<PoliticsDefinition>("Politics.xml");
		GameLauncher.LoadDatabase<ElectionActionDefinition>("ElectionActions.xml");
		GameLauncher.LoadDatabase<GovernmentDefinition>("Governments.xml");
		GameLauncher.LoadDatabase<PlanetColonizationConstructibleElement>("PlanetColonizationConstructibles.xml");
		GameLauncher.LoadDatabase<PlanetImprovementDefinition>("PlanetImprovements.xml");
		GameLauncher.LoadDatabase<StarSystemImprovementDefinition>("StarSystemImprovements.xml", typeof(TradeCompanyHeadquartersStarSystemImprovementDefinition), typeof(TradeCompanySubsidiaryStarSystemImprovementDefinition));
		GameLauncher.LoadDatabase<TradingCompanyDefinition>("TradingCompanies.xml");
		GameLauncher.LoadDatabase<LevelUpRuleDefinition>("LevelUpRules.xml");
		GameLauncher.LoadDatabase<RankPatternDefinition>("RankPatterns.xml");
		GameLauncher.LoadDatabase<PropagatedPlanetDescriptorDefinition>("PropagatedPlanetDescriptors.xml");
		GameLauncher.LoadDatabase<PropagatedPlanetPropertyDefinition>("PropagatedPlanetProperties.xml");
		GameLauncher.LoadDatabase<ForeignAffairsConstructibleElement>("DiplomaticTerms.xml", typeof(DiplomaticTermDefinition), typeof(DiplomaticTermResourceExchangeDefinition));
		GameLauncher.LoadDatabase<AllianceGuiElement>("AllianceGuiElements.xml");
		GameLauncher.LoadDatabase<TradableSubCategoryDefinition>("TradableSubCategories.xml");
		GameLauncher.LoadDatabase<TradableCategoryDefinition>("TradableCategories.xml");
		GameLauncher.LoadDatabase<TradableDefinition>("Tradables.xml", typeof(TradableResourceDefinition), typeof(TradableShipDefinition), typeof(TradableHeroDefinition));
		GameLauncher.LoadDatabase<GuiResourcePropertySet>("GuiResourcePropertySets.xml");
		// The planet scan view's base stats of each planet type; no planet tag modifies them.
		GameLauncher.LoadDatabase<GuiPlanetTypeBaseStats>("GuiPlanetTypeBaseStats.xml");
		Databases.GetOrCreateDatabase<GuiPlanetStatsModifier>();
		GameLauncher.LoadDatabase<PropertyFilteringRuleDefinition>("PropertyFilteringRules.xml");
		GameLauncher.LoadDatabase<Cyrotor.Unity.Gui.Palette>("Palettes.xml");
		GameLauncher.LoadDatabase<Cyrotor.Unity.Gui.PaletteChroma>("PaletteChromas.xml");
		// The loading window shows from here until the client has the game launched and ready.
		Gui.GuiService.ShowWindow<LoadingWindow>(true);
		GameLauncher.LoadDatabase<VictoryConditionDefinition>("VictoryConditions.xml");
		GameLauncher.LoadDatabase<GameStatisticDefinition>("GameStatistics.xml");
		GameLauncher.LoadDatabase<GalaxyGeneratorWeightTableDefinition>("GalaxyGeneratorWeightTables.xml");
		GameLauncher.LoadDatabase<PopulationAspirationDefinition>("PopulationAspirations.xml");
		GameLauncher.LoadDatabase<HeroDefinition>("Heroes.xml");
		GameLauncher.LoadDatabase<HeroSkillDefinition>("HeroSkills.xml");
		GameLauncher.LoadDatabase<HeroSkillTreeDefinition>("HeroSkillTrees.xml");
		GameLauncher.LoadDatabase<DiplomaticAbilityDefinition>("DiplomaticAbilities.xml");
		GameLauncher.LoadDatabase<DiplomaticRelationState>("DiplomaticRelationStates.xml");
		GameLauncher.LoadDatabase<EncounterPlayDefinition>("EncounterPlays.xml");
		GameLauncher.LoadDatabase<EncounterArenaDefinition>("EncounterArenas.xml");
		GameLauncher.LoadDatabase<GroundBattleStrategyDefinition>("GroundBattleStrategies.xml");
		GameLauncher.LoadDatabase<WarPointsRewardDefinition>("WarPointsRewards.xml");
		GameLauncher.LoadDatabase<ScoreProviderListDefinition>("ScoreProviderLists.xml");
		GameLauncher.LoadDatabase<RemainsDefinition>("Remains.xml", typeof(GroundBattleRemainsDefinition), typeof(EncounterRemainsDefinition), typeof(MinorFactionRemainsDefinition));
		GameLauncher.LoadDatabase<GroundBattleOutcomeDefinition>("GroundBattleOutcomes.xml", typeof(GroundBattleOutcomeCaptureDefinition), typeof(GroundBattleOutcomeRazeDefinition));
		GameLauncher.LoadDatabase<FleetMissionDefinition>("FleetMissions.xml");
		GameLauncher.LoadDatabase<PiratePowerLevelDefinition>("PiratePowerLevels.xml");
		GameLauncher.LoadDatabase<TemporaryEffectDefinition>("TemporaryEffects.xml", typeof(TemporaryEffectMinorRelationDefinition));
		GameLauncher.LoadDatabase<HeroDefinition>("Heroes.xml");
		GameLauncher.LoadDatabase<MinigameDefinition>("Minigames.xml", typeof(KingOfTheHillMinigameDefinition), typeof(ExplorationMinigameDefinition));
		GameLauncher.LoadDatabase<TechnologyQuadrantDefinition>("TechnologyQuadrants.xml");
		GameLauncher.LoadDatabase<ScienceConstructibleElement>("TechnologyStages.xml", typeof(TechnologyStageDefinition));
		GameLauncher.LoadDatabase<SalvoDefinition>("Salvos.xml");
		GameLauncher.LoadDatabase<BasicModuleDefinition>("CitadelModules.xml", typeof(BasicWeaponModuleDefinition));
		GameLauncher.LoadDatabase<CitadelDefinition>("Citadels.xml");
		GameLauncher.LoadDatabase<EncounterSequenceDefinition>("EncounterSequences.xml");
		GameLauncher.LoadDatabase<EncounterFlotillaMatchDefinition>("EncounterFlotillaMatches.xml");
		GameLauncher.LoadDatabase<ResourceDepositDefinition>("ResourceDeposits.xml");
		// The flights of a fleet's modules (colonization, probes) to their targets on the galaxy.
		GameLauncher.LoadDatabase<Cyrotor.Unity.Framework.AnimationCurve>("AnimationCurves.xml");
		// The technologies are science elements too: the research screen's wrappers and the hacking of technologies read them there.
		foreach (TechnologyDefinition technology in Databases.GetDatabase<TechnologyDefinition>(false))
		{
			Databases.GetDatabase<ScienceConstructibleElement>(false).Touch(technology);
		}
		// The planet improvements are what the industry lists and builds.
		foreach (PlanetImprovementDefinition planetImprovement in Databases.GetDatabase<PlanetImprovementDefinition>(false))
		{
			Databases.GetOrCreateDatabase<ConstructibleElement>().Touch(planetImprovement);
			Databases.GetOrCreateDatabase<IndustryConstructibleElement>().Touch(planetImprovement);
		}
		// So are the star system improvements, which the system screen lists.
		foreach (StarSystemImprovementDefinition starSystemImprovement in Databases.GetDatabase<StarSystemImprovementDefinition>(false))
		{
			Databases.GetOrCreateDatabase<ConstructibleElement>().Touch(starSystemImprovement);
			Databases.GetOrCreateDatabase<IndustryConstructibleElement>().Touch(starSystemImprovement);
		}
		// The battle plays are unlocks: a technology that their prerequisite names gives them to the empire's deck.
		foreach (EncounterPlayDefinition play in Databases.GetDatabase<EncounterPlayDefinition>(false))
		{
			Databases.GetOrCreateDatabase<UnlockDatatableElement>().Touch(play);
		}
		// The runtime's content is loaded: its listeners (the GUI wrappers provider) build on it; the
		// tables they read that the data doesn't fill stand empty.
		Databases.GetOrCreateDatabase<MinorFaction>();
		Databases.GetOrCreateDatabase<FactionTrait>();
		Databases.GetOrCreateDatabase<GovernmentDefinition>();
		Databases.GetOrCreateDatabase<AnomalyDefinition>();
		Databases.GetOrCreateDatabase<AnomalyReductionDefinition>();
		Databases.GetOrCreateDatabase<EncounterPlayDefinition>();
		Databases.GetOrCreateDatabase<EmpireImprovementDefinition>();
		Databases.GetOrCreateDatabase<ScienceConstructibleElement>();
		Databases.GetOrCreateDatabase<TechnologyLinkDefinition>();
		Databases.GetOrCreateDatabase<UnlockDatatableElement>();
		Databases.GetOrCreateDatabase<RuntimeModule>();
		Databases.GetOrCreateDatabase<GuiSorter>();
		Databases.GetOrCreateDatabase<SystemSupervisorDefinition>();
		RuntimeService runtimeService = Services.GetService<IRuntimeService>() as RuntimeService;
		runtimeService.ChangeRuntime(RuntimeChangeAction.Load, runtimeService.Runtime);
		List<MajorFaction> majorFactions = new List<MajorFaction>();
		foreach (Faction faction in factions)
		{
			MajorFaction majorFaction = faction as MajorFaction;
			if (majorFaction != null && !majorFaction.IsHidden && GameLauncher.IsFactionAllowed(majorFaction))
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
		IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();
		Game game = new Game();
		game.Turn = 0;
		GameSettingDefinition difficulty = (gameSettingService != null) ? gameSettingService.GetSettingByLobbyDataName(LobbyData.GameSettings.GameDifficulty) : null;
		if (difficulty != null)
		{
			game.GameDifficulty = gameSettingService.GetSettingValue(difficulty, true);
		}
		game.Academy = new Academy();
		for (int index = 0; index < session.Count; index++)
		{
			LobbySlot slot = session[index];
			StaticString factionName = (gameSettingService != null) ? gameSettingService.GetCompetitorFactionName(index) : slot.FactionName;
			MajorFaction faction = null;
			if (!StaticString.IsNullOrEmpty(factionName))
			{
				faction = factions.GetValue(factionName, null) as MajorFaction;
			}
			if (faction != null && !GameLauncher.IsFactionAllowed(faction))
			{
				faction = majorFactions[index % majorFactions.Count];
				Diagnostics.LogWarning("Slot {0}: the faction '{1}' is refused: its downloadable content is not shared; the slot plays {2}.", index, factionName, faction.Name);
			}
			if (faction == null)
			{
				faction = majorFactions[index % majorFactions.Count];
				Diagnostics.LogWarning("Slot {0}: no major faction '{1}' in the data; the slot plays {2}.", index, factionName, faction.Name);
			}
			MajorEmpire empire = new MajorEmpire(gameEntityRepositoryService.GenerateGUID(), new StaticString("Empire#" + index), faction, slot.ColorIndex);
			game.AddEmpire(empire);
		}
		// The galaxy's minor peoples: an empire for each minor faction, after the major empires.
		foreach (Faction faction in factions)
		{
			MinorFaction minorFaction = faction as MinorFaction;
			if (minorFaction != null && !minorFaction.IsHidden)
			{
				game.AddEmpire(new MinorEmpire(gameEntityRepositoryService.GenerateGUID(), new StaticString("Minor#" + game.Empires.Length), minorFaction, game.Empires.Length));
			}
		}
		// The major and minor empires start somewhere in the galaxy; the pirates and the lessers do not.
		int startingEmpireCount = game.Empires.Length;
		// The pirates play beside the major empires, after them.
		Faction pirateFaction = factions.GetValue(Faction.PirateFaction, null);
		if (pirateFaction != null)
		{
			game.AddEmpire(new PirateEmpire(gameEntityRepositoryService.GenerateGUID(), new StaticString("Pirates"), pirateFaction, game.Empires.Length));
		}
		// The lesser empire holds the galaxy's minor peoples (QuestManager takes the first one).
		Faction lesserFaction = factions.GetValue(GameLauncher.LesserFactionName, null);
		if (lesserFaction != null)
		{
			game.AddEmpire(new LesserEmpire(gameEntityRepositoryService.GenerateGUID(), new StaticString("Lessers"), lesserFaction, game.Empires.Length));
		}
		// The empires are found by their GUID like the other game entities.
		foreach (Empire empire in game.Empires)
		{
			gameEntityRepositoryService.Register(empire);
		}
		int starSystemsPerEmpire = GameLauncher.GetStarSystemsPerEmpire(gameSettingService);
		game.Galaxy = GameLauncher.CreateGalaxy(gameEntityRepositoryService, game.Empires.Length, session.Count, startingEmpireCount, starSystemsPerEmpire);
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
		// Every empire is of the empire class: its base properties come from that descriptor; its
		// faction's traits add theirs.
		SimulationDescriptor classEmpire = Databases.GetDatabase<SimulationDescriptor>(false).GetValue(GameLauncher.ClassEmpireDescriptorName);
		foreach (Empire empire in empires)
		{
			if (classEmpire != null)
			{
				empire.AddDescriptor(classEmpire, false);
			}
			foreach (FactionTrait factionTrait in empire.Faction.EnumerableTraits())
			{
				for (int index = 0; index < factionTrait.Descriptors.Length; index++)
				{
					empire.AddDescriptor(factionTrait.Descriptors[index], false);
				}
			}
		}
		// Each empire creates its departments and they initialize.
		yield return GameLauncher.RunAll("Initialize", empires, empire => empire.Initialize());
		GameLauncher.CreatePlanets(game.Galaxy, gameEntityRepositoryService);
		// A saved game being loaded is read into the game made from its lobby.
		bool savedGameRead = GameSerializationService.ReadPendingGame(game);
		game.Galaxy.Load();
		yield return GameLauncher.RunAll("OnGalaxyLoaded", ancillaries, ancillary => ancillary.OnGalaxyLoaded(game.Galaxy));
		// Ignited ancillaries hold the services their Load and LoadGame use (QuestManager).
		yield return GameLauncher.RunAll("Ignite", ancillaries, ancillary => ancillary.Ignite(serviceContainer));
		// A new game loads from no archive: the ancillaries set up their empty state.
		yield return GameLauncher.RunAll("Load", ancillaries, ancillary => ancillary.Load(null));
		yield return GameLauncher.RunAll("Load", empires, empire => empire.Load());
		yield return GameLauncher.RunAll("LoadGame", empires, empire => empire.LoadGame(game));
		yield return GameLauncher.RunAll("LoadGame", ancillaries, ancillary => ancillary.LoadGame(game));
		if (!savedGameRead)
		{
			GameLauncher.SettleHomeSystems(game);
			GameLauncher.CreateStartingFleets(game, gameEntityRepositoryService);
		}
		if (gameService != null)
		{
			gameService.SetGame(game);
		}
		GameLauncher.BindPlayers(session, game);
		// The local player controls the empire of the human slot, once the game is created.
		IPlayerControllerRepositoryControl playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		for (int index = 0; index < session.Count && playerControllerRepository != null; index++)
		{
			if (session[index].IsHuman)
			{
				playerControllerRepository.SetActivePlayerController(playerControllerRepository.GetPlayerControllerById(game.Empires[index].Name.ToString()));
				break;
			}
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

	// Each slot's empire gets its player: the person at this machine for the human slot, the AI for the others.
	private static void BindPlayers(Session session, Game game)
	{
		for (int index = 0; index < session.Count; index++)
		{
			LobbySlot slot = session[index];
			MajorEmpire empire = (MajorEmpire)game.Empires[index];
			empire.BindPlayer(new Player(empire)
			{
				Type = slot.IsHuman ? PlayerType.Graphical : PlayerType.Headless,
				Location = PlayerLocation.Local,
				LocalizedName = slot.IsHuman ? "%DefaultPlayerName" : Gui.Localize("%AIPlayerName"),
				SteamID = slot.SteamIDMember,
				TeamIndex = index,
				AiExecutionMode = slot.IsHuman ? Cyrotor.AI.Common.AIPlayerExecutionMode.NOT_ACTIVATED : Cyrotor.AI.Common.AIPlayerExecutionMode.ARTIFICIAL_INTELLIGENCE
			});
		}
	}

	// A faction that a downloadable content restricts is played only when the content is shared.
	internal static bool IsFactionAllowed(Faction faction)
	{
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		bool allowed;
		return downloadableContentService == null || !downloadableContentService.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Faction, faction.Name, out allowed) || allowed;
	}

	// The factions, each also in the table of its kind (major or minor).
	private static Database<Faction> LoadFactions()
	{
		Database<Faction> factions = Databases.GetOrCreateDatabase<Faction>();
		if (factions.Count == 0)
		{
			string path = Path.Combine(GameLauncher.DataDirectory, GameLauncher.FactionsFileName);
			int count = factions.LoadXmlFile(path, typeof(MajorFaction), typeof(MinorFaction), typeof(Faction));
			Diagnostics.Log("{0} faction(s) loaded from '{1}'.", count, path);
			foreach (Faction faction in factions)
			{
				if (faction is MajorFaction)
				{
					Databases.GetOrCreateDatabase<MajorFaction>().Touch((MajorFaction)faction);
					// Its affinity and traits are the faction traits the GUI describes.
					foreach (FactionTrait trait in new List<FactionTrait>(faction.EnumerableTraits()) { faction.Affinity })
					{
						Databases.GetOrCreateDatabase<FactionTrait>().Touch(trait);
					}
				}
				else if (faction is MinorFaction)
				{
					Databases.GetOrCreateDatabase<MinorFaction>().Touch((MinorFaction)faction);
				}
			}
		}
		return factions;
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

	/// <summary>
	/// Starts the runtime: the registry, the factions and the game settings come from the data, then
	/// the managers that wait for the runtime (GameSettingManager) load what they need.
	/// </summary>
	public static void StartRuntime(RuntimeService runtimeService)
	{
		string path = Path.Combine(GameLauncher.DataDirectory, GameLauncher.RegistryFileName);
		Cyrotor.Unity.Runtime.Runtime.Registry.LoadFile(path);
		// The lobby's slots are given their factions among the major ones.
		GameLauncher.LoadFactions();
		GameLauncher.LoadDatabase<GameSettingDefinition>(GameLauncher.GameSettingsFileName);
		// The main menu reads its entries before any game.
		GameLauncher.LoadDatabase<Cyrotor.Unity.Gui.GuiElement>("GuiElements.xml", typeof(FleetsScreenGuiElement), typeof(EmpireActionGuiElement), typeof(TechnologyScreenGuiElement), typeof(Cyrotor.Unity.Gui.ExtendedGuiElement), typeof(TechnologyGuiElement2), typeof(GroundBattleOutcomeGuiElement), typeof(AffinityGuiElement), typeof(LoadingWindowGuiElement), typeof(PoliticsGuiElement), typeof(GovernmentGuiElement), typeof(TradableSectionGuiElement), typeof(VictoryScreenGuiElement), typeof(MainMenuScreenGuiElement), typeof(FidsiParametersGuiElement), typeof(ContextualPromptGuiElement), typeof(NewGameScreenGuiElement), typeof(ScanViewWindowGuiElement), typeof(StarSystemOverviewScanViewGuiElement), typeof(PlanetScanViewWindowGuiElement));
		Databases.GetOrCreateDatabase<GameSettingRestrictionDefinition>();
		runtimeService.ChangeRuntime(RuntimeChangeAction.Start, new Cyrotor.Unity.Runtime.Runtime());
	}

	// The galaxy size setting's item tells how many star systems the galaxy holds an empire; an
	// unknown size is reported and the setting's default is played.
	private static int GetStarSystemsPerEmpire(IGameSettingService gameSettingService)
	{
		GameSettingDefinition setting = (gameSettingService != null) ? gameSettingService.GetSettingByLobbyDataName(LobbyData.WorldSettings.GalaxySize) : null;
		if (setting == null)
		{
			return GameLauncher.DefaultStarSystemsPerEmpire;
		}
		string value = gameSettingService.GetSettingValue(setting, true);
		GameSettingDefinition.ItemDefinition item = setting.GetItemDefinitionByName(value);
		if (item == null)
		{
			Diagnostics.LogError("Unknown galaxy size '{0}': the galaxy is made {1}.", value, setting.DefaultName);
			item = setting.GetItemDefinitionByName(setting.DefaultName);
		}
		for (int index = 0; item != null && item.KeyValuePairs != null && index < item.KeyValuePairs.Length; index++)
		{
			int count;
			if (item.KeyValuePairs[index].Key == GameLauncher.StarSystemsPerEmpireKey && int.TryParse(item.KeyValuePairs[index].Value, out count))
			{
				Diagnostics.Log("Galaxy size '{0}': {1} star system(s) an empire.", item.Name, count);
				return count;
			}
		}
		return GameLauncher.DefaultStarSystemsPerEmpire;
	}

	// A small galaxy in one constellation, each star system linked to the next around a ring: a few
	// star systems a major empire and one a minor empire. The major empires start evenly spread
	// around it, the minor empires between them.
	private static Galaxy CreateGalaxy(GameEntityRepositoryService gameEntityRepositoryService, int empireCount, int majorEmpireCount, int startingEmpireCount, int starSystemsPerEmpire)
	{
		int minorEmpireCount = startingEmpireCount - majorEmpireCount;
		int count = Math.Max(2, majorEmpireCount * starSystemsPerEmpire + minorEmpireCount);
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
			links.Add(new WarpLink(gameEntityRepositoryService.GenerateGUID(), gameNodes[index], gameNodes[(index + 1) % count]));
		}
		NodePosition[] startingPositions = new NodePosition[startingEmpireCount];
		List<int> freeNodes = new List<int>();
		for (int index = 0; index < count; index++)
		{
			freeNodes.Add(index);
		}
		for (int index = 0; index < majorEmpireCount; index++)
		{
			startingPositions[index] = new NodePosition(index * count / Math.Max(1, majorEmpireCount));
			freeNodes.Remove(startingPositions[index].NodeIndex);
		}
		List<int> nodesLeft = new List<int>(freeNodes);
		for (int index = 0; index < minorEmpireCount && nodesLeft.Count > 0; index++)
		{
			int node = freeNodes[(index * freeNodes.Count / minorEmpireCount + freeNodes.Count / (2 * minorEmpireCount)) % freeNodes.Count];
			if (!nodesLeft.Remove(node))
			{
				node = nodesLeft[0];
				nodesLeft.RemoveAt(0);
			}
			startingPositions[majorEmpireCount + index] = new NodePosition(node);
		}
		Galaxy galaxy = new Galaxy(0, empireCount, gameNodes, links, startingPositions);
		foreach (GameNode gameNode in gameNodes)
		{
			gameNode.Initialize(galaxy);
		}
		galaxy.Size = new Vector3(2f * GameLauncher.GalaxyRadius, 0f, 2f * GameLauncher.GalaxyRadius);
		return galaxy;
	}

	// Each star system gets a few planets of the planet types and sizes the data holds, drawn from
	// the galaxy's seed.
	private static void CreatePlanets(Galaxy galaxy, GameEntityRepositoryService gameEntityRepositoryService)
	{
		List<SimulationDescriptor> planetTypes = new List<SimulationDescriptor>();
		List<SimulationDescriptor> planetSizes = new List<SimulationDescriptor>();
		foreach (SimulationDescriptor descriptor in Databases.GetDatabase<SimulationDescriptor>(false))
		{
			if (descriptor.Type == GameLauncher.PlanetTypeDescriptorType)
			{
				planetTypes.Add(descriptor);
			}
			else if (descriptor.Type == GameLauncher.PlanetSizeDescriptorType)
			{
				planetSizes.Add(descriptor);
			}
		}
		if (planetTypes.Count == 0)
		{
			Diagnostics.LogError("The data holds no planet type: the star systems have no planets.");
			return;
		}
		ResourceDepositDefinition[] depositDefinitions = Databases.GetDatabase<ResourceDepositDefinition>(false).GetValues();
		System.Random random = new System.Random(galaxy.Seed);
		foreach (StarSystemNode starSystemNode in galaxy.StarSystemNodes)
		{
			int planetCount = GameLauncher.MinimumPlanetsPerStarSystem + random.Next(GameLauncher.MaximumPlanetsPerStarSystem - GameLauncher.MinimumPlanetsPerStarSystem + 1);
			for (int index = 0; index < planetCount; index++)
			{
				Planet planet = new Planet(gameEntityRepositoryService.GenerateGUID(), new StaticString("Planet " + index), starSystemNode, index);
				planet.AddDescriptor(planetTypes[random.Next(planetTypes.Count)], false);
				if (planetSizes.Count > 0)
				{
					planet.AddDescriptor(planetSizes[random.Next(planetSizes.Count)], false);
				}
				starSystemNode.AttachPlanet(planet);
			}
			// Each star system's last planet holds a deposit, the deposits dealt in turn.
			if (depositDefinitions.Length > 0)
			{
				Planet planet = starSystemNode.Planets[planetCount - 1];
				ResourceDeposit deposit = new ResourceDeposit(planet, depositDefinitions[starSystemNode.NodePosition.NodeIndex % depositDefinitions.Length], 0);
				deposit.Load(planet);
				planet.AddResourceDeposit(deposit);
			}
		}
	}

	// The minor empires, and the major empires whose faction has no super colonizer to found theirs,
	// found their home systems on their starting star systems, as a made galaxy holds them (a saved
	// game already holds them).
	private static void SettleHomeSystems(Game game)
	{
		foreach (Empire empire in game.Empires)
		{
			if (empire.HasSuperColonizer || !(empire is MinorEmpire || empire is MajorEmpire))
			{
				continue;
			}
			StarSystemNode starSystemNode = game.Galaxy.GetGameNode(game.Galaxy.StartingPositions[empire.Index]) as StarSystemNode;
			if (starSystemNode == null || starSystemNode.Planets.Count == 0)
			{
				Diagnostics.LogWarning("{0} has no star system with a planet to live on.", empire.Name);
				continue;
			}
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior.HomeSystemNode != null)
			{
				continue;
			}
			Planet planet = starSystemNode.Planets[0];
			GameEntityGUID colonizedStarSystemGUID;
			GameEntityGUID colonizedPlanetGUID;
			GameEntityGUID hangarGUID;
			GameEntityGUID propagandaGUID;
			departmentOfTheInterior.GetOrGenerateGUIDsForColonization(planet, StarSystemState.Colony, out colonizedStarSystemGUID, out colonizedPlanetGUID, out hangarGUID, out propagandaGUID);
			starSystemNode.HomeSystemEmpireIndex = empire.Index;
			if (!departmentOfTheInterior.ColonizeHome(planet, colonizedStarSystemGUID, colonizedPlanetGUID, hangarGUID, ColonizationContext.None))
			{
				Diagnostics.LogWarning("{0} could not found its home system on {1}.", empire.Name, starSystemNode.Name);
			}
		}
	}

	// Each major empire starts with its motherships in a fleet at its starting position: its faction's
	// traits unlock its starting ship designs, the mothership design among them gives the motherships
	// and the super-colonizer design a ship (the one that founds the home system); the others are only
	// built. An empire that founded its home system at the start starts with its designs alone.
	private static void CreateStartingFleets(Game game, GameEntityRepositoryService gameEntityRepositoryService)
	{
		int mothershipCount = Mothership.GetStartingNumberOfMotherships(game.Galaxy);
		foreach (MajorEmpire empire in game.EnumerableMajorEmpires)
		{
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			List<ShipDesign> startingShipDesigns = new List<ShipDesign>();
			foreach (FactionTrait factionTrait in empire.Faction.EnumerableTraits())
			{
				for (int index = 0; factionTrait.UnlockedAbstractShipDesigns != null && index < factionTrait.UnlockedAbstractShipDesigns.Length; index++)
				{
					StaticString shipDesignName;
					if (!empire.Faction.AbstractToShipDesignDictionary.TryGetValue(factionTrait.UnlockedAbstractShipDesigns[index], out shipDesignName))
					{
						shipDesignName = factionTrait.UnlockedAbstractShipDesigns[index];
					}
					startingShipDesigns.Add(departmentOfDefense.ServerAddShipDesign(shipDesignName));
				}
			}
			if (departmentOfDefense.Fleets.Count > 0 || empire.GetAgency<DepartmentOfTheInterior>().HomeSystemNode != null)
			{
				continue;
			}
			ShipDesign mothershipDesign = Mothership.GetLatestMothershipShipDesign(empire);
			if (mothershipDesign == null)
			{
				Diagnostics.LogWarning("{0} ({1}) has no mothership design: it starts without a fleet.", empire.Name, empire.Faction.Name);
				continue;
			}
			Fleet fleet = departmentOfDefense.CreateFleet(gameEntityRepositoryService.GenerateGUID(), game.Galaxy.StartingPositions[empire.Index]);
			for (int index = 0; index < mothershipCount; index++)
			{
				departmentOfDefense.CreateShipInGarrison(gameEntityRepositoryService.GenerateGUID(), mothershipDesign, fleet).ComputeIndustryCost(empire);
			}
			foreach (ShipDesign shipDesign in startingShipDesigns.FindAll(design => design.Ship.IsSuperColonizer))
			{
				departmentOfDefense.CreateShipInGarrison(gameEntityRepositoryService.GenerateGUID(), shipDesign, fleet).ComputeIndustryCost(empire);
			}
		}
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
