/*
 * Tracks the local player's progress toward Steam achievements and statistics by listening to
 * game-wide events and to two departments of the empire the active player controls. BindServices
 * hooks game creation, raised events and runtime changes. When a game is created, the manager
 * caches difficulty names, planet types and special node types, then follows active-player changes
 * and moves its department fields to the new empire through Unbind and Bind. Raised events are
 * routed by their runtime type through a dictionary that is filled only once Steam data has
 * loaded. Most handlers return unless the event concerns the active empire, then raise a statistic
 * to a new high or set an achievement before calling Commit. A runtime change can mark the manager
 * disabled when modding tools or gameplay-changing modules are in use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Most handlers read the stored statistic first and write only a strictly larger value, so those
/// statistics behave as high-water marks. DUST_GAINED and TURNS_PLAYED are the exceptions: they
/// grow by addition instead.
/// </summary>
public class AchievementManager : SteamAchievementManager
{
	/// <summary>
	/// Signature of every entry in eventHandlers. Each handler receives the base GameEvent and
	/// casts it to the concrete event type it was registered under.
	/// </summary>
	private delegate void AchievementEventHandler(GameEvent raisedEvent);

	/// <summary>
	/// The eight faction quest achievements that HasUnlockedAllQuestAchievements requires before it
	/// grants COMPLETE_FACTION_QUEST_ALL. OnEventQuestCompleted builds names with the same prefix
	/// from quest tags, so a tag outside this list can still set an achievement without counting
	/// toward the full set.
	/// </summary>
	private static readonly string[] FactionQuestAchievements = new string[8]
	{
		"COMPLETE_FACTION_QUEST_HORATIO", "COMPLETE_FACTION_QUEST_CRAVERS", "COMPLETE_FACTION_QUEST_VENETIANS", "COMPLETE_FACTION_QUEST_TIMELORDS", "COMPLETE_FACTION_QUEST_SOPHONS", "COMPLETE_FACTION_QUEST_UNFALLEN", "COMPLETE_FACTION_QUEST_TERRANS", "COMPLETE_FACTION_QUEST_VAMPIRILIS"
	};

	/// <summary>
	/// Per-system properties sampled at the end of each turn. Each one maps to a statistic named
	/// "MAX_" plus its upper-cased form, so "NetSystemGrowth" becomes "MAX_NETSYSTEMGROWTH".
	/// </summary>
	private static readonly string[] SystemNetProperties = new string[5] { "NetSystemGrowth", "NetSystemProduction", "NetSystemMoney", "NetSystemResearch", "NetSystemEmpirePoint" };

	/// <summary>
	/// Completing this quest grants ArchivistAchievementName. The first time that ARCH_POINTS is
	/// still 0, the handler also sets the statistic to 1 and notifies the GUI element named below.
	/// </summary>
	private static readonly StaticString ArchivistQuestName = new StaticString("ExplorationQuest28");

	private static readonly StaticString ArchivistStatisticName = new StaticString("ARCH_POINTS");

	private static readonly StaticString ArchivistAchievementName = new StaticString("ARCHIVIST_UNLOCKED");

	private static readonly StaticString ArchivistGuiElementName = new StaticString("UnlockedContentArchivist");

	private IRuntimeService runtimeService;

	private IGameService gameService;

	private ISessionService sessionService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private IEventService eventService;

	/// <summary>
	/// Set in GameService_CreateGameComplete and read by handlers for the empire list, the
	/// difficulty, the academy and the current turn.
	/// </summary>
	private Game game;

	/// <summary>
	/// Tags from the ExistingPlanets weight table. The array stays null until a game is created and
	/// that table is found, yet OnEventPostEndTurn iterates it.
	/// </summary>
	private StaticString[] planetTypes;

	/// <summary>
	/// Distinct special node definition names present in the galaxy, leaving out
	/// SpecialNodeVaulters. Filled only when both earlier database lookups in
	/// GameService_CreateGameComplete succeed.
	/// </summary>
	private StaticString[] specialNodeTypes;

	/// <summary>
	/// Set by Bind and cleared by Unbind. Handlers compare the event's empire to it by reference to
	/// ignore events about other empires.
	/// </summary>
	private MajorEmpire activeEmpire;

	private bool activeFactionIsCustom;

	/// <summary>
	/// Upper-cased faction name, with Sheredyn and Mezari replaced by the United Empire name in
	/// Bind. Faction checks cast it to StaticString before comparing.
	/// </summary>
	private string activeFactionName;

	/// <summary>
	/// This and the other department fields are fetched together from the bound empire in Bind and
	/// set back to null in Unbind.
	/// </summary>
	private DepartmentOfTheInterior departmentOfTheInterior;

	private DepartmentOfDefense departmentOfDefense;

	private DepartmentOfLabour departmentOfLabour;

	private DepartmentOfEducation departmentOfEducation;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private DepartmentOfInternalAffairs departmentOfInternalAffairs;

	private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;

	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	private DepartmentOfScience departmentOfScience;

	private DepartmentOfCommerce departmentOfCommerce;

	/// <summary>
	/// Stays null until Load registers the handlers, which happens only after Steam statistics and
	/// achievements are loaded. Until then EventService_EventRaised drops every event.
	/// </summary>
	private Dictionary<Type, AchievementEventHandler> eventHandlers;

	/// <summary>
	/// Item names of the GameDifficulty setting in definition order. OnEventVictoryAchieved uses
	/// the position of the current difficulty in this list as the difficulty number.
	/// </summary>
	private List<StaticString> gameDifficulties = new List<StaticString>();

	/// <summary>
	/// Scratch set owned by OnEventGhostSystemCreated, which clears it on each call. It holds the
	/// indexes of the other empires that share a node with one of the active empire's ghost
	/// systems.
	/// </summary>
	private HashSet<int> allGhostedEmpire = new HashSet<int>();

	/// <summary>
	/// Scratch map used inside one OnEventBattleReport call. It sums the command points of
	/// destroyed enemy ships per garrison GUID and is cleared both before and after use.
	/// </summary>
	private Dictionary<GameEntityGUID, float> destroyedEnemyFleetCommandPointsCache = new Dictionary<GameEntityGUID, float>();

	/// <summary>
	/// Becomes true the first time Load finds the stats both requested and received. After that,
	/// Load returns at once.
	/// </summary>
	public bool SteamStatsAndAchievementsLoaded { get; private set; }

	/// <summary>
	/// Coroutine that waits for each service in turn. Every subscription is made right after the
	/// bind that sets the field it uses, so the field is never null when its event is hooked.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();

		SetLastError(0, "Waiting for service dependencies...");

		yield return BindService<IGameService>(delegate(IGameService service)
		{
			gameService = service;
		});

		// Monitors the creation of a new game
		gameService.CreateGameComplete += this.GameService_CreateGameComplete;

		yield return BindService<ISessionService>(delegate(ISessionService service)
		{
			sessionService = service;
		});

		yield return BindService<IEventService>(delegate(IEventService service)
		{
			eventService = service;
		});

		// Monitors events
		eventService.EventRaised += this.EventService_EventRaised;

		yield return BindService<IRuntimeService>(delegate(IRuntimeService service)
		{
			runtimeService = service;
		});

		// Monitors changements of the running modules
		runtimeService.RuntimeChange += this.RuntimeService_RuntimeChange;
	}

	/// <summary>
	/// Can be called many times: from game creation and from runtime changes. base.Load runs on
	/// each call until loading succeeds, and the flags it leaves decide whether the manager counts
	/// as loaded.
	/// </summary>
	public override void Load()
	{
		if (SteamStatsAndAchievementsLoaded)
		{
			return;
		}
		base.Load();

		if (SteamStatsAndAchievementsRequested && SteamStatsAndAchievementsReceived)
		{
			SteamStatsAndAchievementsLoaded = true;
			// Guards against building the handler dictionary twice; RegisterEventHandlers uses
			// Add, which throws on duplicate keys.
			if (eventHandlers == null)
			{
				RegisterEventHandlers();
			}
		}
	}

	/// <summary>
	/// Each service is checked for null because binding may not have reached it, and the player
	/// controller service is only fetched once a game has been created. Unbind then drops the
	/// department subscriptions and references before the base class releases.
	/// </summary>
	protected override void Releasing()
	{
		if (gameService != null)
		{
			gameService.CreateGameComplete -= this.GameService_CreateGameComplete;
		}
		if (playerControllerRepositoryService != null)
		{
			playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
		}
		if (eventService != null)
		{
			eventService.EventRaised -= this.EventService_EventRaised;
		}
		if (runtimeService != null)
		{
			runtimeService.RuntimeChange -= this.RuntimeService_RuntimeChange;
		}
		Unbind();

		base.Releasing();
	}

	/// <summary>
	/// Adds positive EmpireMoney collections to DUST_GAINED. Zero or negative amounts and other
	/// resources are ignored; a collection of 12.5 adds 12.5.
	/// </summary>
	private void DepartmentOfTheTreasury_ResourceCollected(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (!SteamStatsAndAchievementsLoaded)
		{
			return;
		}

		if (e.Amount > 0f && e.ResourceDefinition.Name == DepartmentOfTheTreasury.Resources.EmpireMoney)
		{
			AddToStatistic("DUST_GAINED", e.Amount);
		}
	}

	/// <summary>
	/// Reacts only to actions added to the bound empire's labour department. The portal check and
	/// the honor check run one after the other, each skipped once its achievement is held.
	/// </summary>
	private void DepartmentOfLabour_EntityActionsChanged(object sender, CollectionChangeEventArgs e)
	{
		if (!SteamStatsAndAchievementsLoaded)
		{
			return;
		}

		if (e.Action != CollectionChangeAction.Add)
		{
			return;
		}

		// Needs a portal move by a fleet of at least 7 command points whose goal position holds a
		// pirate lair in the Colony state.
		if (!GetAchievement("VAULTERS_TELEPORTTOPIRATE"))
		{
			if (e.Element is UsePortalFleetAction usePortalFleetAction)
			{
				Fleet fleet = usePortalFleetAction.Fleet;
				Game.AssertNotNull(fleet);
				if (fleet.CommandPoints >= 7f)
				{
					IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
					Game.AssertNotNull(service);
					// Several colonized systems can share one position, so every one is examined
					// until a pirate lair in the Colony state is found.
					foreach (ColonizedStarSystem value in service.GetValues(usePortalFleetAction.Context_Movement.GoalPosition))
					{
						if (value.State != StarSystemState.Colony || !(value is PirateLair))
						{
							continue;
						}
						SetAchievement("VAULTERS_TELEPORTTOPIRATE");
						Commit();
						break;
					}
				}
			}
		}

		// Returning here ends the handler, so keep any later check above this line or it will stop
		// running once this achievement is unlocked.
		if (GetAchievement("HISSHOS_MANY_SIMULTANEOUS_HONORACTIONS"))
		{
			return;
		}

		// Counts every HonorAction the department currently holds, the new one included, and keeps
		// the highest count seen. With 3 stored and 4 now active, the statistic becomes 4.
		if (e.Element is HonorAction)
		{
			HonorAction[] entityActionsByType = departmentOfLabour.GetEntityActionsByType<HonorAction>();
			if (entityActionsByType.Length > GetStatisticValue("HISSHOS_SIMULTANEOUS_HONORACTIONS"))
			{
				SetStatisticValue("HISSHOS_SIMULTANEOUS_HONORACTIONS", entityActionsByType.Length);
				Commit();
			}
		}
	}

	/// <summary>
	/// GetType returns the exact runtime type, so an event whose class derives from a registered
	/// type finds no handler.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		if (eventHandlers != null && e.RaisedEvent != null && eventHandlers.TryGetValue(e.RaisedEvent.GetType(), out var value))
		{
			value(e.RaisedEvent);
		}
	}

	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
		// A failed game creation leaves the cached game data unchanged and binds nothing.
		if (e.Exception != null)
		{
			return;
		}

		// Retries loading here; when Steam data is still missing, setup continues anyway but no
		// handler is registered yet.
		Load();

		if (!SteamStatsAndAchievementsLoaded)
		{
			Game.LogWarning("[Achievement] Steam user statistics and achievements haven't been loaded yet.");
		}

		Game.AssertNotNull(gameService);
		game = (gameService.Game as Game);
		Game.AssertNotNull(game);

		playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(playerControllerRepositoryService);
		// Binding to an empire happens only when this event fires, not during game creation
		// itself.
		playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;

		IDatabase<GameSettingDefinition> database = Databases.GetDatabase<GameSettingDefinition>();
		Game.AssertNotNull(database);
		// Returning here, or at the next lookup, leaves planetTypes and specialNodeTypes unset for
		// this game.
		if (!database.TryGetValue(new StaticString("GameDifficulty"), out var value))
		{
			Data.LogError("[Achievement] Could not retrieve GameSettingDefinition 'GameDifficulty'");
			return;
		}

		// Appended in definition order, so the index of a difficulty in this list matches its
		// position in the setting.
		for (int i = 0; i < value.ItemDefinitions.Length; i++)
		{
			gameDifficulties.Add(value.ItemDefinitions[i].Name);
		}

		IDatabase<GalaxyGeneratorWeightTableDefinition> weightTableDatabase = Databases.GetDatabase<GalaxyGeneratorWeightTableDefinition>();
		Game.AssertNotNull(weightTableDatabase);
		if (!weightTableDatabase.TryGetValue(new StaticString("ExistingPlanets"), out var existingPlanetsTable))
		{
			Data.LogError("Could not retrieve GalaxyGeneratorWeightTable 'ExistingPlanets'");
			return;
		}

		planetTypes = new StaticString[existingPlanetsTable.Entries.Count];
		for (int j = 0; j < existingPlanetsTable.Entries.Count; j++)
		{
			planetTypes[j] = existingPlanetsTable.Entries[j].Tag;
		}

		Game currentGame = Game.GetGame();
		Game.AssertNotNull(currentGame);

		// The set keeps one entry per special node type however many nodes share it. Vaulters
		// nodes are left out, so displacing onto one is never required.
		HashSet<StaticString> set = new HashSet<StaticString>();
		foreach (SpecialNode specialNode in currentGame.Galaxy.SpecialNodes)
		{
			StaticString name = specialNode.SpecialNodeDefinition.Name;
			if (!(name == "SpecialNodeVaulters"))
			{
				set.Add(name);
			}
		}

		specialNodeTypes = set.ToArray();
	}

	/// <summary>
	/// IsDisabled is cleared on every runtime change, whatever its action. Only Runtime_Mods goes
	/// on to re-check the disabling conditions; LoadStarted, Loaded and any other action return
	/// right after the reset.
	/// </summary>
	private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
	{
		if (base.IsDisabled)
		{
			Game.Log("[Achievement] Steam achievements restored.");
			base.IsDisabled = false;
		}

		switch (e.Action)
		{
		case RuntimeChangeAction.Runtime_Mods:
			break;
		case RuntimeChangeAction.LoadStarted:
		case RuntimeChangeAction.Loaded:
		default:
			return;
		}

		Load();

		// Modding tools disable achievements before the module list is examined.
		if (Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
		{
			Game.LogWarning("[Achievement] Steam achievements are disabled when using modding tools.");
			base.IsDisabled = true;
		}
		if (base.IsDisabled)
		{
			return;
		}
		RuntimeChangeAction action = e.Action;
		if (action != RuntimeChangeAction.Runtime_Mods)
		{
			return;
		}
		// The vanilla core module is skipped. The first other module that has plugins and modifies
		// gameplay disables achievements, and the scan stops there.
		if (e.Runtime != null && e.Runtime.Configuration != null)
		{
			for (int i = 0; i < e.Runtime.RuntimeModules.Count; i++)
			{
				RuntimeModule runtimeModule = e.Runtime.RuntimeModules[i];
				if (runtimeModule.Type == RuntimeModuleType.Core && runtimeModule.Name == runtimeService.VanillaModuleName)
				{
					continue;
				}
				if (runtimeModule.Plugins != null && runtimeModule.ModifiesGameplay)
				{
					Game.LogWarning("[Achievement] Steam achievements are disabled when playing a modified game.");
					base.IsDisabled = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Changes with no controller or no empire leave the current binding in place. Otherwise Unbind
	/// runs first so the old empire's department handlers are removed before new ones are added.
	/// </summary>
	private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		if (e.ActivePlayerController != null && e.ActivePlayerController.Empire != null)
		{
			Unbind();
			Bind(e.ActivePlayerController.Empire as MajorEmpire);
		}
	}

	/// <summary>
	/// Runs at every end of turn with no empire filter, reading the bound empire's current state.
	/// Each statistic below is raised only when beaten, and one Commit at the end sends them all.
	/// </summary>
	private void OnEventPostEndTurn(GameEvent eventRaised)
	{
		IncrementStatistic("TURNS_PLAYED");

		// Vampirilis only: the highest net lifeforce seen becomes MAX_NETEMPIRELIFEFORCE.
		if ((StaticString)activeFactionName == Faction.Names.VampirilisToUpper)
		{
			if (!departmentOfTheTreasury.TryGetNetResourceValue(activeEmpire, DepartmentOfTheTreasury.Resources.EmpireLifeforce, out var netLifeforce, true))
			{
				Game.LogError("[Achievement] Could not retrieve NetEmpireLifeForce on '{0}'", activeEmpire);
			}
			if (netLifeforce > GetStatisticValue("MAX_NETEMPIRELIFEFORCE"))
			{
				SetStatisticValue("MAX_NETEMPIRELIFEFORCE", netLifeforce);
			}
		}

		// Takes, for each property, the largest value over all colonized systems. The maxima start
		// at 0, so negative values never raise a statistic. Systems with growth 5 and 12 give 12
		// for MAX_NETSYSTEMGROWTH.
		float[] maxNetPropertyValues = new float[SystemNetProperties.Length];
		for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
			for (int j = 0; j < maxNetPropertyValues.Length; j++)
			{
				float netPropertyValue = colonizedStarSystem.GetPropertyValue(SystemNetProperties[j]);
				if (netPropertyValue > maxNetPropertyValues[j])
				{
					maxNetPropertyValues[j] = netPropertyValue;
				}
			}
		}
		for (int k = 0; k < maxNetPropertyValues.Length; k++)
		{
			string statisticName = "MAX_" + SystemNetProperties[k].ToUpper();
			if (maxNetPropertyValues[k] > GetStatisticValue(statisticName))
			{
				SetStatisticValue(statisticName, maxNetPropertyValues[k]);
			}
		}

		// The lowest stock among Strategic1 to Strategic6, starting from int.MaxValue. Stocks of
		// 40, 15, 22, 30, 18 and 25 give 15. If any stock cannot be read, the minimum becomes 0,
		// which never beats the stored value.
		float minStrategicStock = int.MaxValue;
		for (int l = 1; l <= 6; l++)
		{
			StaticString strategicResourceName = new StaticString("Strategic" + l);
			if (!departmentOfTheTreasury.TryGetResourceStockValue(activeEmpire, strategicResourceName, out var strategicStock, false))
			{
				Game.LogError("[Achievement] Could not retrieve {1} on '{0}'", activeEmpire, strategicResourceName);
				minStrategicStock = 0f;
				break;
			}
			if (strategicStock < minStrategicStock)
			{
				minStrategicStock = strategicStock;
			}
		}
		if (minStrategicStock > GetStatisticValue("MIN_STRATEGIC_STOCK"))
		{
			SetStatisticValue("MIN_STRATEGIC_STOCK", minStrategicStock);
		}

		// Counts companies at level 6 or higher and, in the same loop, looks for a trade route
		// from home to Auriga. With no home system, the position stays Invalid and only a company
		// headquartered at Invalid would match.
		int highLevelCompanyCount = 0;
		NodePosition other = NodePosition.Invalid;
		if (departmentOfTheInterior.HomeSystemNode != null)
		{
			other = departmentOfTheInterior.HomeSystemNode.NodePosition;
		}
		// The hasHomeToAurigaRoute flag is seeded from the achievement itself. Once the achievement is unlocked, the
		// route search is skipped for every company, while the level count still runs.
		bool hasHomeToAurigaRoute = GetAchievement("OWN_TRADEROUTE_FROM_HOME_TO_AURIGA");
		for (int m = 0; m < departmentOfCommerce.TradingCompanies.Count; m++)
		{
			TradingCompany tradingCompany = departmentOfCommerce.TradingCompanies[m];
			if (tradingCompany.Level >= 6)
			{
				highLevelCompanyCount++;
			}
			if (hasHomeToAurigaRoute)
			{
				continue;
			}
			// Only companies headquartered on the home system node are searched for an Auriga
			// route.
			if (tradingCompany.HeadquartersNodePosition != other)
			{
				continue;
			}
			// A route qualifies when its subsidiary node is a star system that has the planet
			// named UniquePlanetAuriga.
			foreach (TradingRoute enumerableTradingRoute in tradingCompany.EnumerableTradingRoutes)
			{
				if (!(enumerableTradingRoute.TradingCompanySubsidiaryGameNode is StarSystemNode starSystemNode))
				{
					continue;
				}
				for (int n = 0; n < starSystemNode.Planets.Count; n++)
				{
					Planet planet = starSystemNode.Planets[n];
					if (planet.UniquePlanetName == "UniquePlanetAuriga")
					{
						hasHomeToAurigaRoute = true;
						break;
					}
				}
				if (hasHomeToAurigaRoute)
				{
					break;
				}
			}
		}
		if (highLevelCompanyCount > GetStatisticValue("TRADECOMPANIES_LEVEL_7"))
		{
			SetStatisticValue("TRADECOMPANIES_LEVEL_7", highLevelCompanyCount);
		}
		if (hasHomeToAurigaRoute)
		{
			SetAchievement("OWN_TRADEROUTE_FROM_HOME_TO_AURIGA");
		}

		// Cravers only: counts stolen systems whose every planet is fully depleted. A stolen
		// system with no planets counts, because its flag starts true.
		if ((StaticString)activeFactionName == Faction.Names.CraversToUpper)
		{
			int depletedStolenSystemCount = 0;
			for (int systemIndex = 0; systemIndex < departmentOfTheInterior.ColonizedStarSystems.Count; systemIndex++)
			{
				ColonizedStarSystem stolenSystem = departmentOfTheInterior.ColonizedStarSystems[systemIndex];
				if (!stolenSystem.WasStolen)
				{
					continue;
				}
				bool isFullyDepleted = true;
				for (int planetIndex = 0; planetIndex < stolenSystem.Node.Planets.Count; planetIndex++)
				{
					Planet stolenSystemPlanet = stolenSystem.Node.Planets[planetIndex];
					if (stolenSystemPlanet.GetDepletionState() != Planet.DepletionState.FullyDepleted)
					{
						isFullyDepleted = false;
						break;
					}
				}
				if (isFullyDepleted)
				{
					depletedStolenSystemCount++;
				}
			}
			if (depletedStolenSystemCount > GetStatisticValue("INVADED_SYSTEMS_DEPLETED"))
			{
				SetStatisticValue("INVADED_SYSTEMS_DEPLETED", depletedStolenSystemCount);
			}
		}

		// Requires every tag in planetTypes to be colonized; an empty array would pass at once.
		if (!GetAchievement("COLONIZE_EACH_PLANET_TYPE"))
		{
			bool hasColonizedEveryPlanetType = true;
			for (int planetTypeIndex = 0; planetTypeIndex < planetTypes.Length; planetTypeIndex++)
			{
				StaticString planetType = planetTypes[planetTypeIndex];
				if (!departmentOfTheInterior.HasColonizedPlanetType(planetType))
				{
					hasColonizedEveryPlanetType = false;
					break;
				}
			}
			if (hasColonizedEveryPlanetType)
			{
				SetAchievement("COLONIZE_EACH_PLANET_TYPE");
			}
		}

		// The government and the main politics must both have changed, and at least four laws must
		// be active, all checked on the same turn.
		if (departmentOfDomesticAffairs.Senate.HasChangedGovernment && departmentOfDomesticAffairs.Senate.HasChangedMainPolitics && departmentOfDomesticAffairs.Senate.ActiveLaws.Count >= 4)
		{
			SetAchievement("CHANGE_GOVERNMENT_POLITICS_AND_LAWS");
		}

		int maxAgreementCount = 0;
		for (int relationIndex = 0; relationIndex < departmentOfForeignAffairs.DiplomaticRelations.Count; relationIndex++)
		{
			DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.DiplomaticRelations[relationIndex];
			// Only relations with major empires are counted. maxAgreementCount ends as the highest number of
			// the three listed agreements held with any single empire, from 0 to 3.
			if (!(game.Empires[diplomaticRelation.OtherEmpireIndex] is MajorEmpire))
			{
				continue;
			}
			int agreementCount = 0;
			if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.VisionSharing))
			{
				agreementCount++;
			}
			if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.ScienceAgreement))
			{
				agreementCount++;
			}
			if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.ShareTradingRouteBranches))
			{
				agreementCount++;
			}
			if (agreementCount > maxAgreementCount)
			{
				maxAgreementCount = agreementCount;
			}
		}
		if (maxAgreementCount > GetStatisticValue("BENEFICIAL_DIPLOMATIC_AGREEMENTS"))
		{
			SetStatisticValue("BENEFICIAL_DIPLOMATIC_AGREEMENTS", maxAgreementCount);
		}

		// Unfallen only: counts roots on systems owned by other empires that are at Peace with the
		// active empire; roots on no system or on the player's own systems are skipped.
		if ((StaticString)activeFactionName == Faction.Names.UnfallenToUpper)
		{
			int peacefulRootCount = 0;
			for (int rootIndex = 0; rootIndex < departmentOfTheInterior.Roots.Count; rootIndex++)
			{
				SpaceRoots spaceRoots = departmentOfTheInterior.Roots[rootIndex];
				if (spaceRoots.ColonizedStarSystem == null)
				{
					continue;
				}
				Empire empire = spaceRoots.ColonizedStarSystem.Empire;
				if (empire == activeEmpire || empire == null)
				{
					continue;
				}
				DiplomaticRelation rootsOwnerRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire);
				Game.AssertNotNull(rootsOwnerRelation);
				if (rootsOwnerRelation.HasAbility(DiplomaticAbilityDefinition.Names.Peace))
				{
					peacefulRootCount++;
				}
			}
			if (peacefulRootCount > GetStatisticValue("UNFALLEN_SYMBIOSES"))
			{
				SetStatisticValue("UNFALLEN_SYMBIOSES", peacefulRootCount);
			}
		}

		// Recorded for every faction, not only the Unfallen.
		float value = activeEmpire.GetPropertyValue(SimulationProperties.Empire.UnrootedSystemsCount);
		if (value > GetStatisticValue("UNROOTED_ENEMY_UNFALLEN"))
		{
			SetStatisticValue("UNROOTED_ENEMY_UNFALLEN", value);
		}

		// Catches the Opbot hero already sitting on an Auriga system; OnEventHeroAssigned catches
		// the moment of assignment.
		if (!GetAchievement("VAULTERS_OPBOT_ON_AURIGA") && (StaticString)activeFactionName == Faction.Names.VaultersToUpper)
		{
			for (int heroIndex = 0; heroIndex < departmentOfEducation.ActiveHeroes.Count; heroIndex++)
			{
				Hero hero = departmentOfEducation.ActiveHeroes[heroIndex];
				if (hero.Definition.Name != "HeroOpbot01" || hero.Role == null || !(hero.Role.Assignation is ColonizedStarSystem heroSystem))
				{
					continue;
				}
				bool isOnAuriga = false;
				for (int colonizedPlanetIndex = 0; colonizedPlanetIndex < heroSystem.PlanetsColonized.Count; colonizedPlanetIndex++)
				{
					ColonizedPlanet colonizedPlanet = heroSystem.PlanetsColonized[colonizedPlanetIndex];
					if (colonizedPlanet.Planet.UniquePlanetName == "UniquePlanetAuriga")
					{
						isOnAuriga = true;
						break;
					}
				}
				if (isOnAuriga)
				{
					SetAchievement("VAULTERS_OPBOT_ON_AURIGA");
					Commit();
					break;
				}
			}
		}

		// All three counts must be above zero on the same turn.
		if (!GetAchievement("OWN_ALL_JUGGERNAUT_TYPES"))
		{
			bool ownsCitadel = activeEmpire.GetPropertyValue(SimulationProperties.Empire.CitadelCount) > 0f;
			bool ownsObliterator = activeEmpire.GetPropertyValue(SimulationProperties.Empire.ObliteratorCount) > 0f;
			bool ownsBattleship = activeEmpire.GetPropertyValue(SimulationProperties.Empire.BattleshipCount) > 0f;
			if (ownsCitadel && ownsObliterator && ownsBattleship)
			{
				SetAchievement("OWN_ALL_JUGGERNAUT_TYPES");
			}
		}

		if (!GetAchievement("ACCUMULATE_PROCESSING_POWER1"))
		{
			float maxProcessingPowerStock = activeEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireProcessingPowerStock);
			if (maxProcessingPowerStock > GetStatisticValue("MAX_PROCESSING_POWER"))
			{
				SetStatisticValue("MAX_PROCESSING_POWER", maxProcessingPowerStock);
			}
		}

		Commit();
	}

	/// <summary>
	/// Sets the victory-type achievement, the faction or custom-faction achievement, the difficulty
	/// achievements and several conditional ones, then commits once. The type name loses "Victory"
	/// and is upper-cased, so a value named ScienceVictory gives "WIN_SCIENCE_VICTORY".
	/// </summary>
	private void OnEventVictoryAchieved(GameEvent eventRaised)
	{
		EventVictoryAchieved eventVictoryAchieved = eventRaised as EventVictoryAchieved;
		if (eventVictoryAchieved.Empire != activeEmpire)
		{
			return;
		}

		SetAchievement(new StaticString(string.Format("WIN_{0}_VICTORY", eventVictoryAchieved.VictoryType.ToString().Replace("Victory", string.Empty).ToUpper())));

		// Custom factions share one achievement; other factions use their bound name, so Sheredyn
		// and Mezari give the United Empire achievement.
		if (activeFactionIsCustom)
		{
			SetAchievement("WIN_FACTIONCUSTOM_VICTORY");
		}
		else
		{
			SetAchievement(new StaticString(string.Format("WIN_{0}_VICTORY", activeFactionName)));
		}

		// Single-player only: a win also unlocks every lower difficulty. Index 2 sets
		// WIN_DIFFICULTY2_VICTORY, then 1, then 0.
		if (sessionService.Session.SessionMode == SessionMode.Single)
		{
			int difficultyIndex = gameDifficulties.IndexOf(game.GameDifficulty);
			if (difficultyIndex == -1)
			{
				Game.LogError("[Achievement] Couldn't get difficulty index for: " + game.GameDifficulty);
			}
			else
			{
				for (int wonDifficultyIndex = difficultyIndex; wonDifficultyIndex >= 0; wonDifficultyIndex--)
				{
					SetAchievement(new StaticString(string.Format("WIN_DIFFICULTY{0}_VICTORY", wonDifficultyIndex.ToString())));
				}
			}
		}

		// Cravers must win under GovernmentDemocracy with Politics04 as main politics.
		if ((StaticString)activeFactionName == Faction.Names.CraversToUpper && departmentOfDomesticAffairs.Senate.Government.Definition.Name == "GovernmentDemocracy" && departmentOfDomesticAffairs.Senate.MainPoliticsName == "Politics04")
		{
			SetAchievement("CRAVERS_WIN_ECOLOGIST_DEMOCRACY_VICTORY");
		}

		// The battles-won stock is truncated to int; any value of 0 or below sets the achievement.
		int battlesWonCount = (int)activeEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireBattleWonStock);
		if (battlesWonCount <= 0)
		{
			SetAchievement("WIN_NO_BATTLE_VICTORY");
		}

		// Hisshos must never have dropped below 50 honor; the empire's lowest recorded honor stock
		// is compared with 50.
		if (!GetAchievement("HISSHOS_STAY_ABOVE_MINIMUMHONOR") && (StaticString)activeFactionName == Faction.Names.HisshosToUpper)
		{
			float lowestHonorStock = activeEmpire.GetPropertyValue(SimulationProperties.Empire.LowestEmpireHonorStock);
			if (lowestHonorStock >= 50f)
			{
				SetAchievement("HISSHOS_STAY_ABOVE_MINIMUMHONOR");
			}
		}

		if (!GetAchievement("WIN_NO_CAPTURE_VICTORY"))
		{
			float systemsCapturedCount = activeEmpire.GetPropertyValue(SimulationProperties.Empire.SystemsCapturedCount);
			if (systemsCapturedCount <= 0f)
			{
				SetAchievement("WIN_NO_CAPTURE_VICTORY");
			}
		}

		Commit();
	}

	/// <summary>
	/// Fires on ground battles won by the active empire and copies the empire's
	/// pirate-lairs-destroyed count when it beats the stored value.
	/// </summary>
	private void OnEventGroundBattleWon(GameEvent eventRaised)
	{
		EventGroundBattleWon eventGroundBattleWon = eventRaised as EventGroundBattleWon;
		if (eventGroundBattleWon.Empire != activeEmpire || GetAchievement("DESTROY_MANY_PIRATE_LAIRS"))
		{
			return;
		}
		float propertyValue = activeEmpire.GetPropertyValue(SimulationProperties.Empire.PirateLairsDestroyed);
		if (propertyValue > GetStatisticValue("PIRATE_LAIRS_DESTROYED"))
		{
			SetStatisticValue("PIRATE_LAIRS_DESTROYED", propertyValue);
			Commit();
		}
	}

	/// <summary>
	/// Runs up to three independent checks on the active empire's encounter group and the enemy
	/// group; the last one returns early once its achievement is held.
	/// </summary>
	private void OnEventBattleReport(GameEvent eventRaised)
	{
		EventBattleReport eventBattleReport = eventRaised as EventBattleReport;
		if (eventBattleReport.Empire != activeEmpire)
		{
			return;
		}

		Encounter encounter = eventBattleReport.Encounter;
		Game.AssertNotNull(encounter);

		EncounterGroup groupByEmpireIndex = encounter.GetGroupByEmpireIndex(activeEmpire.Index);
		Game.AssertNotNull(groupByEmpireIndex);

		EncounterGroup enemyGroup = encounter.GetEnemyGroup(groupByEmpireIndex.Index);
		Game.AssertNotNull(enemyGroup);

		// Hisshos only, against an enemy that did not retreat, in a fight with at most one battle
		// phase. Phases are counted only when there are several phase reports, so a single report
		// counts as zero phases and qualifies.
		if (!GetAchievement("HISSHOS_DESTROY_MANY_COMMANDPOINTS_QUICKLY") && (StaticString)activeFactionName == Faction.Names.HisshosToUpper && !enemyGroup.HasRetreated())
		{
			int battlePhaseCount = 0;
			if (encounter.PhaseReports.Count > 1)
			{
				EncounterSequenceDefinition encounterSequenceDefinition = EncounterSequenceDefinition.GetEncounterSequenceDefinition(ServerEncounter.encounterSequenceName);
				Data.AssertNotNull(encounterSequenceDefinition);
				for (int i = 0; i < encounter.PhaseReports.Count; i++)
				{
					EncounterPhaseReport encounterPhaseReport = encounter.PhaseReports[i];
					if (encounterSequenceDefinition.Phases[encounterPhaseReport.PhaseIndex].IsBattlePhase)
					{
						battlePhaseCount++;
					}
				}
			}
			if (battlePhaseCount <= 1)
			{
				// Destroyed points equal the enemy setup total minus the points of every ship not
				// destroyed. A 20-point setup with survivors of 3 and 5 points gives 12.
				int destroyedCommandPoints = (int)enemyGroup.Setup.OverallCommandPoints;
				ReadOnlyCollection<EncounterShip> encounterShips = enemyGroup.GetEncounterShips();
				foreach (EncounterShip enemyShip in encounterShips)
				{
					if (enemyShip.Status != EncounterEntityStatus.Destroyed)
					{
						destroyedCommandPoints -= enemyShip.Ship.CommandPoints;
					}
				}
				if (destroyedCommandPoints > GetStatisticValue("HISSHOS_COMMANDPOINTS_DESTROYED_QUICKLY"))
				{
					SetStatisticValue("HISSHOS_COMMANDPOINTS_DESTROYED_QUICKLY", destroyedCommandPoints);
					Commit();
				}
			}
		}

		// Needs a battleship in the player's group and a destroyed juggernaut in the enemy group
		// in the same encounter.
		if (!GetAchievement("DESTROY_JUGGERNAUT_WITH_BATTLESHIP"))
		{
			bool hasBattleship = false;
			ReadOnlyCollection<EncounterShip> encounterShips2 = groupByEmpireIndex.GetEncounterShips();
			foreach (EncounterShip ownShip in encounterShips2)
			{
				if (ownShip.ShipDesign.Role.Name == ShipRoleDefinition.ShipRoleBattleship)
				{
					hasBattleship = true;
					break;
				}
			}
			bool destroyedJuggernaut = false;
			ReadOnlyCollection<EncounterShip> encounterShips3 = enemyGroup.GetEncounterShips();
			foreach (EncounterShip possibleJuggernaut in encounterShips3)
			{
				if (possibleJuggernaut.ShipDesign.Ship.IsJuggernaut && possibleJuggernaut.Status == EncounterEntityStatus.Destroyed)
				{
					destroyedJuggernaut = true;
					break;
				}
			}
			if (hasBattleship && destroyedJuggernaut)
			{
				SetAchievement("DESTROY_JUGGERNAUT_WITH_BATTLESHIP");
				Commit();
			}
		}

		if (GetAchievement("DESTROY_MANY_COMMAND_POINTS_WHILE_INVISIBLE"))
		{
			return;
		}

		// Sums destroyed enemy points per garrison, tells each of the player's surviving fleets
		// about every destroyed garrison, then asks each fleet for its count with a four-turn
		// invisibility threshold. The local best is raised as it goes, so later fleets must beat
		// the new value.
		destroyedEnemyFleetCommandPointsCache.Clear();
		int numberOfTurnInvisibleBeforeCountingFleetDestroyed = 4;
		ReadOnlyCollection<EncounterShip> encounterShips4 = enemyGroup.GetEncounterShips();
		foreach (EncounterShip enemyGroupShip in encounterShips4)
		{
			if (enemyGroupShip.Status == EncounterEntityStatus.Destroyed)
			{
				float propertyValue = enemyGroupShip.GetPropertyValue(SimulationProperties.Ship.CommandPoints);
				if (destroyedEnemyFleetCommandPointsCache.ContainsKey(enemyGroupShip.GarrisonGUID))
				{
					destroyedEnemyFleetCommandPointsCache[enemyGroupShip.GarrisonGUID] += propertyValue;
				}
				else
				{
					destroyedEnemyFleetCommandPointsCache[enemyGroupShip.GarrisonGUID] = propertyValue;
				}
			}
		}
		EncounterContender contenderByEmpireIndex = encounter.GetContenderByEmpireIndex(activeEmpire.EmpireIndex);
		float statisticValue = GetStatisticValue("MAX_NUMBER_OF_COMMAND_POINTS_DESTROYED_WHILE_INVISIBLE");
		ReadOnlyCollection<EncounterGarrison> garrisons = Array.AsReadOnly(contenderByEmpireIndex.Garrisons);
		foreach (EncounterGarrison encounterGarrison in garrisons)
		{
			if (!(encounterGarrison.Garrison is Fleet fleet) || fleet.IsDestroyed)
			{
				continue;
			}
			foreach (GameEntityGUID key in destroyedEnemyFleetCommandPointsCache.Keys)
			{
				fleet.NotifyEnemyFleetDestroyed(destroyedEnemyFleetCommandPointsCache[key]);
			}
			int fleetsDestroyedWhileInvisible = fleet.GetNumberOfFleetDestroyedWhileInvisible(numberOfTurnInvisibleBeforeCountingFleetDestroyed);
			if (fleetsDestroyedWhileInvisible > statisticValue)
			{
				SetStatisticValue("MAX_NUMBER_OF_COMMAND_POINTS_DESTROYED_WHILE_INVISIBLE", fleetsDestroyedWhileInvisible);
				Commit();
				statisticValue = fleetsDestroyedWhileInvisible;
			}
		}
		destroyedEnemyFleetCommandPointsCache.Clear();
	}

	/// <summary>
	/// Two checks: Horatio taking another Horatio major empire's home system, and any faction
	/// taking a Sisters of Mercy minor empire.
	/// </summary>
	private void OnEventSystemGainedFromGroundBattle(GameEvent eventRaised)
	{
		EventSystemGainedFromGroundBattle eventSystemGainedFromGroundBattle = eventRaised as EventSystemGainedFromGroundBattle;
		if (eventSystemGainedFromGroundBattle.Empire != activeEmpire)
		{
			return;
		}

		if (!GetAchievement("HORATIO_INVADE_HORATIO") && (StaticString)activeFactionName == Faction.Names.HoratioToUpper && eventSystemGainedFromGroundBattle.InvadedEmpire is MajorEmpire majorEmpire && (StaticString)majorEmpire.Faction.Name.ToString().ToUpper() == Faction.Names.HoratioToUpper)
		{
			DepartmentOfTheInterior agency = majorEmpire.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(agency);
			if (eventSystemGainedFromGroundBattle.ColonizedStarSystem.Node == agency.HomeSystemNode)
			{
				SetAchievement("HORATIO_INVADE_HORATIO");
				Commit();
			}
		}

		if (!GetAchievement("INVADE_SISTERSOFMERCY") && eventSystemGainedFromGroundBattle.InvadedEmpire is MinorEmpire minorEmpire && (StaticString)minorEmpire.Faction.Name.ToString().ToUpper() == Faction.Names.SistersOfMercyToUpper)
		{
			SetAchievement("INVADE_SISTERSOFMERCY");
			Commit();
		}
	}

	/// <summary>
	/// Sophons record the empire's first-researched count. Any faction also checks the quadrant of
	/// the unlocked technology; a quadrant named TechnologyQuadrantX would map to
	/// "RESEARCH_QUADRANT_X".
	/// </summary>
	private void OnEventTechnologyUnlocked(GameEvent eventRaised)
	{
		EventTechnologyUnlocked eventTechnologyUnlocked = eventRaised as EventTechnologyUnlocked;
		if (eventTechnologyUnlocked.Empire != activeEmpire)
		{
			return;
		}

		if ((StaticString)activeFactionName == Faction.Names.SophonsToUpper && (int)activeEmpire.GetPropertyValue(SimulationProperties.Empire.TechnologiesUnlockedFirst) > GetStatisticValue("SOPHONS_TECHNOLOGIES_RESEARCHED_FIRST"))
		{
			SetStatisticValue("SOPHONS_TECHNOLOGIES_RESEARCHED_FIRST", (int)activeEmpire.GetPropertyValue(SimulationProperties.Empire.TechnologiesUnlockedFirst));
			Commit();
		}

		TechnologyDefinition technologyDefinition = eventTechnologyUnlocked.TechnologyDefinition;
		Game.AssertNotNull(technologyDefinition);

		if (technologyDefinition.TechnologyStage != null)
		{
			Game.AssertNotNull(technologyDefinition.TechnologyStage.TechnologyQuadrant);
			string quadrantAchievementName = string.Format("RESEARCH_QUADRANT_{0}", technologyDefinition.TechnologyStage.TechnologyQuadrant.Name.ToString().Replace("TechnologyQuadrant", string.Empty).ToUpper());
			bool achievement = GetAchievement(quadrantAchievementName);
			if (!achievement && departmentOfScience.IsTechnologyQuadrantFullyResearched(technologyDefinition.TechnologyStage.TechnologyQuadrant.Name))
			{
				SetAchievement(quadrantAchievementName);
				Commit();
			}
		}
	}

	/// <summary>
	/// Faction-specific pairs: Sophons with Mavros and Unfallen with Eyder; other integrations do
	/// nothing.
	/// </summary>
	private void OnEventMinorEmpireIntegrated(GameEvent eventRaised)
	{
		EventMinorEmpireIntegrated eventMinorEmpireIntegrated = eventRaised as EventMinorEmpireIntegrated;
		if (eventMinorEmpireIntegrated.Empire != activeEmpire)
		{
			return;
		}

		string integratedFactionName = eventMinorEmpireIntegrated.IntegratedMinorEmpire.Faction.Name.ToString().ToUpper();
		if ((StaticString)activeFactionName == Faction.Names.SophonsToUpper && (StaticString)integratedFactionName == Faction.Names.MavrosToUpper)
		{
			SetAchievement("SOPHONS_INTEGRATE_MAVROS");
			Commit();
		}

		if ((StaticString)activeFactionName == Faction.Names.UnfallenToUpper && (StaticString)integratedFactionName == Faction.Names.EyderToUpper)
		{
			SetAchievement("UNFALLEN_INTEGRATE_EYDER");
			Commit();
		}
	}

	/// <summary>
	/// Only completed quests that have tags are handled, so a quest with null tags is ignored even
	/// for the Archivist check.
	/// </summary>
	private void OnEventQuestCompleted(GameEvent eventRaised)
	{
		EventQuestCompleted eventQuestCompleted = eventRaised as EventQuestCompleted;
		if (eventQuestCompleted.Empire != activeEmpire)
		{
			return;
		}

		Quest quest = eventQuestCompleted.Quest;
		Game.AssertNotNull(quest);

		Tags tags = quest.QuestDefinition.Tags;
		if (tags != null && quest.State == QuestState.Completed)
		{
			// The achievement is set on every completion. The statistic and the unlock
			// notification happen only while ARCH_POINTS is 0, so the content unlock is announced
			// once.
			if (quest.Name == ArchivistQuestName)
			{
				SetAchievement(ArchivistAchievementName);
				float statisticValue = GetStatisticValue(ArchivistStatisticName);
				if (statisticValue == 0f)
				{
					SetStatisticValue(ArchivistStatisticName, 1f, sendToServer: true);
					EventNewUnlockedContent eventNewUnlockedContent = new EventNewUnlockedContent(activeEmpire, ArchivistGuiElementName);
					eventService.Notify(eventNewUnlockedContent);
				}
			}

			// The winning team's name is upper-cased into the achievement name.
			if (tags.Contains("MetaplotFinalQuest"))
			{
				string winnerTeamName = quest.GetWinnerTeam().ToString().ToUpper();
				StaticString staticString = new StaticString($"WIN_METAPLOT_AS_{winnerTeamName}");
				SetAchievement(staticString);
				Commit();
			}

			// Uses the first tag starting with "FactionQuest"; "FactionFinalQuest" itself does not
			// match that prefix. A tag "FactionQuestHoratio" gives COMPLETE_FACTION_QUEST_HORATIO,
			// and the all-factions check runs after it is set.
			if (tags.Contains("FactionFinalQuest"))
			{
				for (int i = 0; i < tags.Length; i++)
				{
					if (tags[i].ToString().StartsWith("FactionQuest"))
					{
						string factionQuestName = tags[i].ToString().Replace("FactionQuest", string.Empty).ToUpper();
						string factionQuestAchievementName = $"COMPLETE_FACTION_QUEST_{factionQuestName}";
						SetAchievement(factionQuestAchievementName);
						if (HasUnlockedAllQuestAchievements())
						{
							SetAchievement("COMPLETE_FACTION_QUEST_ALL");
						}
						Commit();
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Horatio only: the number of distinct assimilated population affinities is kept as a
	/// high-water mark.
	/// </summary>
	private void OnEventPopulationAssimilated(GameEvent eventRaised)
	{
		EventPopulationAssimilated eventPopulationAssimilated = eventRaised as EventPopulationAssimilated;
		if (eventPopulationAssimilated.Empire != activeEmpire)
		{
			return;
		}

		if ((StaticString)activeFactionName == Faction.Names.HoratioToUpper)
		{
			int count = departmentOfTheInterior.AssimilatedPopulationAffinities.Count;
			if (count > GetStatisticValue("POPULATIONS_SPLICED"))
			{
				SetStatisticValue("POPULATIONS_SPLICED", count);
				Commit();
			}
		}
	}

	/// <summary>
	/// Ownership is taken from the exchanged system's current empire rather than from an event
	/// empire field.
	/// </summary>
	private void OnEventSystemExchange(GameEvent eventRaised)
	{
		EventSystemExchange eventSystemExchange = eventRaised as EventSystemExchange;
		if (eventSystemExchange.ColonizedStarSystem.Empire != activeEmpire)
		{
			return;
		}

		if ((StaticString)activeFactionName == Faction.Names.VenetiansToUpper)
		{
			float propertyValue = activeEmpire.GetPropertyValue(SimulationProperties.Empire.OutpostsSold);
			if (propertyValue > GetStatisticValue("VENETIAN_OUTPOSTS_SOLD"))
			{
				SetStatisticValue("VENETIAN_OUTPOSTS_SOLD", propertyValue);
				Commit();
			}
		}
	}

	/// <summary>
	/// Venetians only: the property name is the election-actions format filled with Politics03.
	/// </summary>
	private void OnEventElectionActionApplied(GameEvent eventRaised)
	{
		EventElectionActionApplied eventElectionActionApplied = eventRaised as EventElectionActionApplied;
		if (eventElectionActionApplied.Empire != activeEmpire)
		{
			return;
		}

		if ((StaticString)activeFactionName == Faction.Names.VenetiansToUpper)
		{
			string propertyName = string.Format(SimulationProperties.Empire.MoneyBasedElectionActionsOnPolitics, "Politics03");
			float propertyValue = activeEmpire.GetPropertyValue(propertyName);
			if (propertyValue > GetStatisticValue("VENETIAN_ELECTIONS_INFLUENCED"))
			{
				SetStatisticValue("VENETIAN_ELECTIONS_INFLUENCED", propertyValue);
				Commit();
			}
		}
	}

	/// <summary>
	/// Membership is tested through the alliance itself. Time Lords then count members whose
	/// upper-cased faction name differs from theirs, so the player's own empire and any other Time
	/// Lords are left out.
	/// </summary>
	private void OnEventEmpireJoinedAlliance(GameEvent eventRaised)
	{
		EventEmpireJoinedAlliance eventEmpireJoinedAlliance = eventRaised as EventEmpireJoinedAlliance;
		if (eventEmpireJoinedAlliance.Alliance.GetAllianceEmpire(activeEmpire) == null)
		{
			return;
		}

		if ((StaticString)activeFactionName == Faction.Names.TimeLordsToUpper)
		{
			int otherFactionAllyCount = 0;
			IEnumerator<AllianceEmpire> enumerator = eventEmpireJoinedAlliance.Alliance.AllianceEmpires;
			while (enumerator.MoveNext())
			{
				if (enumerator.Current.Empire.Faction.Name.ToString().ToUpper() != activeFactionName)
				{
					otherFactionAllyCount++;
				}
			}
			if (otherFactionAllyCount > GetStatisticValue("TIMELORD_ALLIANCE_NOT_TIMELORDS"))
			{
				SetStatisticValue("TIMELORD_ALLIANCE_NOT_TIMELORDS", otherFactionAllyCount);
				Commit();
			}
		}
	}

	/// <summary>
	/// Any time-bubble refill on a wormhole link by the active empire unlocks it.
	/// </summary>
	private void OnEventFleetMovementRefilledByTimeBubble(GameEvent eventRaised)
	{
		EventFleetMovementRefilledByTimeBubble eventFleetMovementRefilledByTimeBubble = eventRaised as EventFleetMovementRefilledByTimeBubble;
		if (eventFleetMovementRefilledByTimeBubble.Empire != activeEmpire || GetAchievement("TIMELORDS_FASTFORWARD_WORMHOLE"))
		{
			return;
		}
		if (eventFleetMovementRefilledByTimeBubble.Link is WormholeLink)
		{
			SetAchievement("TIMELORDS_FASTFORWARD_WORMHOLE");
			Commit();
		}
	}

	/// <summary>
	/// United Empire only: buying out a carrier counts when one of the technologies from the
	/// TechnologyHull6Terrans descriptor was also bought out this turn.
	/// </summary>
	private void OnEventConstructionBuyout(GameEvent eventRaised)
	{
		EventConstructionBuyout eventConstructionBuyout = eventRaised as EventConstructionBuyout;
		if (eventConstructionBuyout.Empire != activeEmpire || GetAchievement("UNITEDEMPIRE_BUYOUT_CARRIER"))
		{
			return;
		}
		if ((StaticString)activeFactionName == Faction.Names.UnitedEmpireToUpper)
		{
			if (eventConstructionBuyout.Construction.ConstructibleElement is ShipDesign shipDesign && shipDesign.Role != null && !(shipDesign.Role.Name != "ShipRoleCarrier"))
			{
				bool hasBoughtOutHullTechnology = false;
				List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor("TechnologyHull6Terrans");
				for (int i = 0; i < technologyNamesByDescriptor.Count; i++)
				{
					if (departmentOfScience.HasBuyoutTechnologyThisTurn(technologyNamesByDescriptor[i]))
					{
						hasBoughtOutHullTechnology = true;
						break;
					}
				}
				if (hasBoughtOutHullTechnology)
				{
					SetAchievement("UNITEDEMPIRE_BUYOUT_CARRIER");
					Commit();
				}
			}
		}
	}

	/// <summary>
	/// The reclaimed mothership must be one whose wreck is credited to the active empire's index.
	/// </summary>
	private void OnEventMothershipReclaimed(GameEvent eventRaised)
	{
		EventMothershipReclaimed eventMothershipReclaimed = eventRaised as EventMothershipReclaimed;
		if (eventMothershipReclaimed.Empire != activeEmpire || GetAchievement("VAMPIRILIS_STEAL_ARK") || eventMothershipReclaimed.Mothership.EmpireWhichWreckedIndex != activeEmpire.Index)
		{
			return;
		}
		SetAchievement("VAMPIRILIS_STEAL_ARK");
		Commit();
	}

	/// <summary>
	/// Needs the event ratio of 100 or more while no other major empire has identified every node.
	/// The event ratio is compared with 100, while the department ratio is compared with 1.
	/// </summary>
	private void OnEventGalaxyDiscoveryMilestoneReached(GameEvent eventRaised)
	{
		EventGalaxyDiscoveryMilestoneReached eventGalaxyDiscoveryMilestoneReached = eventRaised as EventGalaxyDiscoveryMilestoneReached;
		if (eventGalaxyDiscoveryMilestoneReached.Empire != activeEmpire || GetAchievement("EXPLORE_GALAXY_FIRST"))
		{
			return;
		}
		if (eventGalaxyDiscoveryMilestoneReached.Ratio < 100)
		{
			return;
		}
		for (int i = 0; i < game.Empires.Length; i++)
		{
			if (!(game.Empires[i] is MajorEmpire majorEmpire) || majorEmpire == activeEmpire)
			{
				continue;
			}
			DepartmentOfTheInterior agency = majorEmpire.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(agency);
			if (agency.GetNodesExplorationProgressRatio(EntityExploration.State.Identified) >= 1f)
			{
				return;
			}
		}
		SetAchievement("EXPLORE_GALAXY_FIRST");
		Commit();
	}

	/// <summary>
	/// A fleet with a hero must see the academy. The gap is the distance minus the academy's
	/// visibility radius: distance 10 and radius 3 give 7, so a vision range of 8 qualifies.
	/// </summary>
	private void OnEventStarSystemNodeDiscovered(GameEvent eventRaised)
	{
		EventStarSystemNodeDiscovered eventStarSystemNodeDiscovered = eventRaised as EventStarSystemNodeDiscovered;
		if (eventStarSystemNodeDiscovered.Empire != activeEmpire || GetAchievement("DISCOVER_ACADEMY_WITH_HERO"))
		{
			return;
		}
		if (game.Academy == null || game.Academy.WorldAcademy != eventStarSystemNodeDiscovered.StarSystemNode)
		{
			return;
		}

		for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
		{
			Fleet fleet = departmentOfDefense.Fleets[i];
			if (fleet.AssignedHero == null)
			{
				continue;
			}
			float academyVisionGap = GalaxyPosition.Distance(fleet.GalaxyPosition, game.Academy.WorldAcademy.GalaxyPosition) - game.Academy.WorldAcademy.VisibilityRadius;
			if (fleet.VisionRange > academyVisionGap)
			{
				SetAchievement("DISCOVER_ACADEMY_WITH_HERO");
				Commit();
				break;
			}
		}
	}

	/// <summary>
	/// Keeps the highest hero level reached as a high-water mark.
	/// </summary>
	private void OnEventHeroLevelup(GameEvent eventRaised)
	{
		EventHeroLevelup eventHeroLevelup = eventRaised as EventHeroLevelup;
		if (eventHeroLevelup.Empire != activeEmpire)
		{
			return;
		}

		int level = eventHeroLevelup.Hero.Level;
		if (level > GetStatisticValue("MAX_HERO_LEVEL"))
		{
			SetStatisticValue("MAX_HERO_LEVEL", level);
			Commit();
		}
	}

	/// <summary>
	/// Vaulters only: assigning the Opbot hero to a colonized system that has Auriga among its
	/// colonized planets.
	/// </summary>
	private void OnEventHeroAssigned(GameEvent eventRaised)
	{
		EventHeroAssigned eventHeroAssigned = eventRaised as EventHeroAssigned;
		if (eventHeroAssigned.Empire != activeEmpire)
		{
			return;
		}

		if (GetAchievement("VAULTERS_OPBOT_ON_AURIGA"))
		{
			return;
		}

		if ((StaticString)activeFactionName != Faction.Names.VaultersToUpper)
		{
			return;
		}

		if (eventHeroAssigned.Hero.Definition.Name != "HeroOpbot01")
		{
			return;
		}

		if (!(eventHeroAssigned.HeroAssignation is ColonizedStarSystem colonizedStarSystem))
		{
			return;
		}

		for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[i];
			if (colonizedPlanet.Planet.UniquePlanetName == "UniquePlanetAuriga")
			{
				SetAchievement("VAULTERS_OPBOT_ON_AURIGA");
				Commit();
				break;
			}
		}
	}

	/// <summary>
	/// The attack must come from a privateering fleet, target another empire, and hit an empire
	/// whose relation state is Alliance.
	/// </summary>
	private void OnEventFleetHasAttackedAnEnemy(GameEvent eventRaised)
	{
		EventFleetHasAttackedAnEnemy eventFleetHasAttackedAnEnemy = eventRaised as EventFleetHasAttackedAnEnemy;
		if (eventFleetHasAttackedAnEnemy.Empire != activeEmpire)
		{
			return;
		}

		if (eventFleetHasAttackedAnEnemy.AttackedEmpire == eventFleetHasAttackedAnEnemy.Empire)
		{
			return;
		}

		if (GetAchievement("ATTACK_ALLY_WITH_PRIVATEERS"))
		{
			return;
		}

		if (!eventFleetHasAttackedAnEnemy.Fleet.IsPrivateering)
		{
			return;
		}

		DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(eventFleetHasAttackedAnEnemy.AttackedEmpire);
		Game.AssertNotNull(diplomaticRelation);
		if (!(diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.Alliance))
		{
			SetAchievement("ATTACK_ALLY_WITH_PRIVATEERS");
			Commit();
		}
	}

	/// <summary>
	/// United Empire only: destroying a Terran planet with a fleet in which at least one ship
	/// carries Destruction weapons.
	/// </summary>
	private void OnEventPlanetDestroyed(GameEvent eventRaised)
	{
		EventPlanetDestroyed eventPlanetDestroyed = eventRaised as EventPlanetDestroyed;
		if (eventPlanetDestroyed.Destroyer.Empire != activeEmpire)
		{
			return;
		}

		if (GetAchievement("UNITEDEMPIRE_DESTROY_TERRAN_PLANET"))
		{
			return;
		}

		if ((StaticString)activeFactionName == Faction.Names.UnitedEmpireToUpper)
		{
			if (eventPlanetDestroyed.SourceType != "PlanetTypeTerran")
			{
				return;
			}
			bool hasDestructionWeapons = false;
			foreach (Ship destroyerShip in eventPlanetDestroyed.Destroyer.ShipsIncludingHero)
			{
				if (!destroyerShip.HasWeaponModulesOfType(WeaponType.Destruction))
				{
					continue;
				}
				hasDestructionWeapons = true;
			}
			if (!hasDestructionWeapons)
			{
				return;
			}
			SetAchievement("UNITEDEMPIRE_DESTROY_TERRAN_PLANET");
			Commit();
		}
	}

	/// <summary>
	/// Copies the empire's pirate-marks-bought count when it beats the stored value.
	/// </summary>
	private void OnEventPirateMarkBought(GameEvent eventRaised)
	{
		EventPirateMarkBought eventPirateMarkBought = eventRaised as EventPirateMarkBought;
		if (eventPirateMarkBought.Empire != activeEmpire)
		{
			return;
		}

		if (!GetAchievement("BUY_MANY_PIRATE_MARKS"))
		{
			float propertyValue = activeEmpire.GetPropertyValue(SimulationProperties.Empire.PirateMarksBought);
			if (propertyValue > GetStatisticValue("PIRATE_MARKS_BOUGHT"))
			{
				SetStatisticValue("PIRATE_MARKS_BOUGHT", propertyValue);
				Commit();
			}
		}
	}

	/// <summary>
	/// Any capture whose instigator is a pirate empire unlocks it.
	/// </summary>
	private void OnEventShipsCaptured(GameEvent eventRaised)
	{
		EventShipsCaptured eventShipsCaptured = eventRaised as EventShipsCaptured;
		if (eventShipsCaptured.Empire != activeEmpire)
		{
			return;
		}

		if (!GetAchievement("CAPTURE_PIRATE_SHIP") && eventShipsCaptured.Instigator is PirateEmpire)
		{
			SetAchievement("CAPTURE_PIRATE_SHIP");
			Commit();
		}
	}

	/// <summary>
	/// Unlocks when any ship in the firing fleet has TurnOfLastObliteratorFire equal to the current
	/// game turn.
	/// </summary>
	private void OnEventObliteratorFired(GameEvent eventRaised)
	{
		EventObliteratorFired eventObliteratorFired = eventRaised as EventObliteratorFired;
		if (eventObliteratorFired.Empire != activeEmpire || GetAchievement("FIRE_OBLITERATOR_TWICE"))
		{
			return;
		}

		foreach (Ship item in eventObliteratorFired.Fleet.ShipsIncludingHero)
		{
			if (item.TurnOfLastObliteratorFire == game.Turn)
			{
				SetAchievement("FIRE_OBLITERATOR_TWICE");
				Commit();
				break;
			}
		}
	}

	/// <summary>
	/// After a terraform or restore action, every planet in the node must be restored by the active
	/// empire; a node with no planets qualifies.
	/// </summary>
	private void OnEventJuggernautLocalActionEnded(GameEvent eventRaised)
	{
		EventJuggernautLocalActionEnded eventJuggernautLocalActionEnded = eventRaised as EventJuggernautLocalActionEnded;
		if (eventJuggernautLocalActionEnded.Empire != activeEmpire || (eventJuggernautLocalActionEnded.ActionName != TerraformPlanetEmpireLocalAction.ActionDefinitionReference && eventJuggernautLocalActionEnded.ActionName != TerraformPlanetEmpireLocalAction.RestoreActionDefinitionReference))
		{
			return;
		}

		if (GetAchievement("RESTORE_WHOLE_SYSTEM"))
		{
			return;
		}

		StarSystemNode starSystemNode = eventJuggernautLocalActionEnded.GameNode as StarSystemNode;
		Game.AssertNotNull(starSystemNode);
		for (int i = 0; i < starSystemNode.Planets.Count; i++)
		{
			if (starSystemNode.Planets[i].EmpireWhoRestoredIndex != activeEmpire.Index)
			{
				return;
			}
		}

		SetAchievement("RESTORE_WHOLE_SYSTEM");
		Commit();
	}

	/// <summary>
	/// For each of the player's ghost systems, adds the first other empire at the same node that is
	/// not yet counted. Ghosts at two nodes both shared only with empire 3 count 1, so the
	/// statistic counts distinct empires. This handler sets the statistic without calling Commit.
	/// </summary>
	private void OnEventGhostSystemCreated(GameEvent raisedEvent)
	{
		EventGhostSystemCreated eventGhostSystemCreated = raisedEvent as EventGhostSystemCreated;
		Game.AssertNotNull(eventGhostSystemCreated);

		if (eventGhostSystemCreated.Empire != activeEmpire)
		{
			return;
		}

		if (GetAchievement("OWN_GHOST_ON_MANY_OPPONENTS"))
		{
			return;
		}

		DepartmentOfTheInterior agency = activeEmpire.GetAgency<DepartmentOfTheInterior>();
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		allGhostedEmpire.Clear(); // because this variable is a member variable, it's reset at each call.
		foreach (ColonizedStarSystem allColonizedStarSystem in agency.AllColonizedStarSystems)
		{
			if (allColonizedStarSystem.State != StarSystemState.Ghost)
			{
				continue;
			}
			IEnumerable<ColonizedStarSystem> values = service.GetValues(allColonizedStarSystem.NodePosition);
			foreach (ColonizedStarSystem item in values)
			{
				if (item.EmpireIndex != allColonizedStarSystem.EmpireIndex && !allGhostedEmpire.Contains(item.EmpireIndex))
				{
					allGhostedEmpire.Add(item.EmpireIndex);
					break;
				}
			}
		}
		float statisticValue = GetStatisticValue("MAX_HAUNT_PER_EMPIRE");
		if ((float)allGhostedEmpire.Count > statisticValue)
		{
			SetStatisticValue("MAX_HAUNT_PER_EMPIRE", allGhostedEmpire.Count, sendToServer: true);
		}
	}

	/// <summary>
	/// Tracks the most traitors the active empire has in a single system, read from the system
	/// named in the event.
	/// </summary>
	private void OnEventTraitorSpawned(GameEvent eventRaised)
	{
		EventTraitorSpawned eventTraitorSpawned = eventRaised as EventTraitorSpawned;
		if (eventTraitorSpawned.Instigator != activeEmpire)
		{
			return;
		}

		if (!GetAchievement("HAVE_MANY_TRAITORS_IN_SYSTEM"))
		{
			int traitorsCount = eventTraitorSpawned.ColonizedStarSystem.GetTraitorsCount(activeEmpire);
			float statisticValue = GetStatisticValue("MAX_TRAITOR_IN_SYSTEM");
			if ((float)traitorsCount > statisticValue)
			{
				SetStatisticValue("MAX_TRAITOR_IN_SYSTEM", traitorsCount);
				Commit();
			}
		}
	}

	/// <summary>
	/// Fails if the operation starts on, or passes through a node step on, a system owned by the
	/// active empire; other step types are not checked.
	/// </summary>
	private void OnEventHackingOperationSuccessful(GameEvent raisedEvent)
	{
		EventHackingOperationSuccessful eventHackingOperationSuccessful = (EventHackingOperationSuccessful)raisedEvent;
		if (eventHackingOperationSuccessful.Instigator != activeEmpire)
		{
			return;
		}

		if (!GetAchievement("HACK_WITHOUT_CROSSING_OWN_SYSTEM"))
		{
			bool crossedOwnSystem = false;
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem ownStartSystem = service.GetValue(activeEmpire, eventHackingOperationSuccessful.HackingOperation.StartNode.NodePosition);
			if (ownStartSystem != null)
			{
				crossedOwnSystem = true;
			}
			else
			{
				foreach (HackingOperationStep step in eventHackingOperationSuccessful.HackingOperation.Steps)
				{
					if (step is NodeHackingOperationStep)
					{
						NodePosition position = (step as NodeHackingOperationStep).Position;
						ColonizedStarSystem ownStepSystem = service.GetValue(activeEmpire, position);
						if (ownStepSystem != null)
						{
							crossedOwnSystem = true;
							break;
						}
					}
				}
			}
			if (!crossedOwnSystem)
			{
				SetAchievement("HACK_WITHOUT_CROSSING_OWN_SYSTEM");
				Commit();
			}
		}
	}

	/// <summary>
	/// Unlocks when, after a traitor is removed, any colonized planet in the player's system at
	/// that node has zero population.
	/// </summary>
	private void OnEventTraitorRemoved(GameEvent raisedEvent)
	{
		EventTraitorRemoved eventTraitorRemoved = raisedEvent as EventTraitorRemoved;
		if (eventTraitorRemoved.Instigator != activeEmpire)
		{
			return;
		}
		if (!GetAchievement("KILL_MANY_TRAITORS_IN_SYSTEM_AT_ONCE"))
		{
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem value = service.GetValue(activeEmpire, eventTraitorRemoved.GameNode.NodePosition);
			foreach (ColonizedPlanet item in value.PlanetsColonized)
			{
				if (item.PopulationCount == 0)
				{
					SetAchievement("KILL_MANY_TRAITORS_IN_SYSTEM_AT_ONCE");
					Commit();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only loot outcomes that capture traitors count, and the instigator's system at the node must
	/// be left with zero population.
	/// </summary>
	private void OnEventGroundBattleOutcomeApplied(GameEvent raisedEvent)
	{
		EventGroundBattleOutcomeApplied eventGroundBattleOutcomeApplied = raisedEvent as EventGroundBattleOutcomeApplied;
		if (eventGroundBattleOutcomeApplied.Empire != activeEmpire)
		{
			return;
		}
		if (!GetAchievement("UMBRALCHOIR_LOOT_ALL_SYSTEM_POPUPLATION_AT_ONCE"))
		{
			GroundBattleOutcomeLootDefinition groundBattleOutcomeLootDefinition = eventGroundBattleOutcomeApplied.GroundBattleOutcomeDefinition as GroundBattleOutcomeLootDefinition;
			if (groundBattleOutcomeLootDefinition != null && groundBattleOutcomeLootDefinition.CaptureTraitors)
			{
				IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
				ColonizedStarSystem value = service.GetValue(eventGroundBattleOutcomeApplied.Instigator as Empire, eventGroundBattleOutcomeApplied.GameNode.NodePosition);
				if (value.PopulationCount == 0)
				{
					SetAchievement("UMBRALCHOIR_LOOT_ALL_SYSTEM_POPUPLATION_AT_ONCE");
					Commit();
				}
			}
		}
	}

	/// <summary>
	/// Every type in specialNodeTypes must have had a displacement; an empty array passes at once.
	/// </summary>
	private void OnEventDisplacementReport(GameEvent raisedEvent)
	{
		EventDisplacementReport eventDisplacementReport = raisedEvent as EventDisplacementReport;
		if (eventDisplacementReport.Empire != activeEmpire || GetAchievement("UMBRALCHOIR_DISPLACE_SYSTEM_ON_EVERY_SPECIAL_NODE"))
		{
			return;
		}

		bool hasDisplacedOnEveryNodeType = true;
		for (int i = 0; i < specialNodeTypes.Length; i++)
		{
			if (!departmentOfTheInterior.HasDisplacedOnNodeType(specialNodeTypes[i]))
			{
				hasDisplacedOnEveryNodeType = false;
				break;
			}
		}
		if (hasDisplacedOnEveryNodeType)
		{
			SetAchievement("UMBRALCHOIR_DISPLACE_SYSTEM_ON_EVERY_SPECIAL_NODE");
			Commit();
		}
	}

	/// <summary>
	/// Called once, from Load. Each event type maps to exactly one handler; adding a type twice
	/// would throw.
	/// </summary>
	private void RegisterEventHandlers()
	{
		eventHandlers = new Dictionary<Type, AchievementEventHandler>();
		eventHandlers.Add(typeof(EventVictoryAchieved), OnEventVictoryAchieved);
		eventHandlers.Add(typeof(EventPostEndTurn), OnEventPostEndTurn);
		eventHandlers.Add(typeof(EventGroundBattleWon), OnEventGroundBattleWon);
		eventHandlers.Add(typeof(EventGroundBattleOutcomeApplied), OnEventGroundBattleOutcomeApplied);
		eventHandlers.Add(typeof(EventBattleReport), OnEventBattleReport);
		eventHandlers.Add(typeof(EventSystemGainedFromGroundBattle), OnEventSystemGainedFromGroundBattle);
		eventHandlers.Add(typeof(EventTechnologyUnlocked), OnEventTechnologyUnlocked);
		eventHandlers.Add(typeof(EventMinorEmpireIntegrated), OnEventMinorEmpireIntegrated);
		eventHandlers.Add(typeof(EventQuestCompleted), OnEventQuestCompleted);
		eventHandlers.Add(typeof(EventPopulationAssimilated), OnEventPopulationAssimilated);
		eventHandlers.Add(typeof(EventSystemExchange), OnEventSystemExchange);
		eventHandlers.Add(typeof(EventElectionActionApplied), OnEventElectionActionApplied);
		eventHandlers.Add(typeof(EventEmpireJoinedAlliance), OnEventEmpireJoinedAlliance);
		eventHandlers.Add(typeof(EventFleetMovementRefilledByTimeBubble), OnEventFleetMovementRefilledByTimeBubble);
		eventHandlers.Add(typeof(EventConstructionBuyout), OnEventConstructionBuyout);
		eventHandlers.Add(typeof(EventMothershipReclaimed), OnEventMothershipReclaimed);
		eventHandlers.Add(typeof(EventGalaxyDiscoveryMilestoneReached), OnEventGalaxyDiscoveryMilestoneReached);
		eventHandlers.Add(typeof(EventStarSystemNodeDiscovered), OnEventStarSystemNodeDiscovered);
		eventHandlers.Add(typeof(EventHeroLevelup), OnEventHeroLevelup);
		eventHandlers.Add(typeof(EventHeroAssigned), OnEventHeroAssigned);
		eventHandlers.Add(typeof(EventFleetHasAttackedAnEnemy), OnEventFleetHasAttackedAnEnemy);
		eventHandlers.Add(typeof(EventPlanetDestroyed), OnEventPlanetDestroyed);
		eventHandlers.Add(typeof(EventPirateMarkBought), OnEventPirateMarkBought);
		eventHandlers.Add(typeof(EventShipsCaptured), OnEventShipsCaptured);
		eventHandlers.Add(typeof(EventObliteratorFired), OnEventObliteratorFired);
		eventHandlers.Add(typeof(EventJuggernautLocalActionEnded), OnEventJuggernautLocalActionEnded);
		eventHandlers.Add(typeof(EventGhostSystemCreated), OnEventGhostSystemCreated);
		eventHandlers.Add(typeof(EventTraitorSpawned), OnEventTraitorSpawned);
		eventHandlers.Add(typeof(EventHackingOperationSuccessful), OnEventHackingOperationSuccessful);
		eventHandlers.Add(typeof(EventTraitorRemoved), OnEventTraitorRemoved);
		eventHandlers.Add(typeof(EventDisplacementReport), OnEventDisplacementReport);
	}

	/// <summary>
	/// Stores the empire, its faction data and its departments, then subscribes to treasury and
	/// labour events. Callers run Unbind first so an empire is never subscribed twice.
	/// </summary>
	private void Bind(MajorEmpire empire)
	{
		activeEmpire = empire;
		activeFactionIsCustom = empire.Faction.IsCustom;
		activeFactionName = empire.Faction.Name.ToString().ToUpper();

		// Sheredyn and Mezari share the United Empire faction checks and achievements.
		if ((StaticString)activeFactionName == Faction.Names.SheredynToUpper || (StaticString)activeFactionName == Faction.Names.MezariToUpper)
		{
			activeFactionName = (string)Faction.Names.UnitedEmpireToUpper;
		}
		departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		departmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(departmentOfLabour);
		departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		Game.AssertNotNull(departmentOfEducation);
		departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
		Game.AssertNotNull(departmentOfInternalAffairs);
		departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
		Game.AssertNotNull(departmentOfDomesticAffairs);
		departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		departmentOfScience = empire.GetAgency<DepartmentOfScience>();
		Game.AssertNotNull(departmentOfScience);
		departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
		Game.AssertNotNull(departmentOfCommerce);
		// Unbind removes exactly these two subscriptions.
		departmentOfTheTreasury.ResourceCollected += this.DepartmentOfTheTreasury_ResourceCollected;
		departmentOfLabour.EntityActionsChanged += this.DepartmentOfLabour_EntityActionsChanged;
	}

	/// <summary>
	/// Only the treasury and labour departments carry subscriptions to remove; the others are
	/// simply dropped. Safe to call when nothing is bound, since every field is checked for null
	/// first.
	/// </summary>
	private void Unbind()
	{
		if (departmentOfCommerce != null)
		{
			departmentOfCommerce = null;
		}

		if (departmentOfDefense != null)
		{
			departmentOfDefense = null;
		}

		if (departmentOfScience != null)
		{
			departmentOfScience = null;
		}

		if (departmentOfForeignAffairs != null)
		{
			departmentOfForeignAffairs = null;
		}
		
		if (departmentOfDomesticAffairs != null)
		{
			departmentOfDomesticAffairs = null;
		}

		if (departmentOfInternalAffairs != null)
		{
			departmentOfInternalAffairs = null;
		}

		if (departmentOfTheTreasury != null)
		{
			departmentOfTheTreasury.ResourceCollected -= DepartmentOfTheTreasury_ResourceCollected;
			departmentOfTheTreasury = null;
		}

		if (departmentOfLabour != null)
		{
			departmentOfLabour.EntityActionsChanged -= this.DepartmentOfLabour_EntityActionsChanged;
			departmentOfLabour = null;
		}

		if (departmentOfEducation != null)
		{
			departmentOfEducation = null;
		}

		if (departmentOfTheInterior != null)
		{
			departmentOfTheInterior = null;
		}

		activeEmpire = null;
	}

	/// <summary>
	/// Returns false at the first missing achievement, and true only when all eight are held.
	/// </summary>
	private bool HasUnlockedAllQuestAchievements()
	{
		for (int i = 0; i < FactionQuestAchievements.Length; i++)
		{
			StaticString name = new StaticString(FactionQuestAchievements[i]);
			if (!GetAchievement(name))
			{
				return false;
			}
		}
		return true;
	}
}
