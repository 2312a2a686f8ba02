/*
 * Runs an empire's colonization and population bookkeeping. It checks whether a foreign population
 * affinity can be assimilated and removes the required units system by system, and it evaluates a
 * registry formula for the current and next assimilation thresholds. It also reserves or reuses
 * entity GUIDs before colonizing, and seeds the home system with the faction's starting
 * populations. For mothership empires it builds exploited star systems whose planets copy the
 * mothership's movable populations. Owned systems live in starSystems and lost ones in
 * starSystemsLost, and most enumerations walk both.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game.Orders;

// Each OrderProcessor attribute pairs an order class with the name under which this agency
// processes it, and the serialization version tags the saved layout of the class.
[SerializationVersion(14u)]
[OrderProcessor(typeof(OrderAddRepresentatives), "AddRepresentatives")]
[OrderProcessor(typeof(OrderAddTimeBubbleStock), "AddTimeBubbleStock")]
[OrderProcessor(typeof(OrderApplyPopulationBoost), "ApplyPopulationBoost")]
[OrderProcessor(typeof(OrderApplyPopulationDesires), "ApplyPopulationDesires")]
[OrderProcessor(typeof(OrderApplyRebellionSuppressionAction), "ApplyRebellionSuppressionAction")]
[OrderProcessor(typeof(OrderAssimilatePopulation), "AssimilatePopulation")]
[OrderProcessor(typeof(OrderBuyoutSystem), "BuyoutSystem")]
[OrderProcessor(typeof(OrderCaptureStarSystemWithGroundBattle), "CaptureStarSystemWithGroundBattle")]
[OrderProcessor(typeof(OrderCaptureStarSystemWithInfluence), "CaptureStarSystemWithInfluence")]
[OrderProcessor(typeof(OrderChangeOutpostGrowthProvider), "ChangeOutpostGrowthProvider")]
[OrderProcessor(typeof(OrderChangeStarSystemState), "ChangeStarSystemState")]
[OrderProcessor(typeof(OrderColonize), "Colonize")]
[OrderProcessor(typeof(OrderColonizeExploitedStarSystemPlanet), "ColonizeExploitedStarSystemPlanet")]
[OrderProcessor(typeof(OrderColonizeWithDust), "ColonizeWithDust")]
[OrderProcessor(typeof(OrderColonizeWithRoots), "ColonizeWithRoots")]
[OrderProcessor(typeof(OrderConsumeInfluencedSystemPopulation), "ConsumeInfluencedSystemPopulation")]
[OrderProcessor(typeof(OrderCreateExploitedStarSystem), "CreateExploitedStarSystem")]
[OrderProcessor(typeof(OrderCreateTimeBubble), "CreateTimeBubble")]
[OrderProcessor(typeof(OrderDecolonize), "Decolonize")]
[OrderProcessor(typeof(OrderDeliverPopulation), "DeliverPopulation")]
[OrderProcessor(typeof(OrderDestroyGhostPlanet), "DestroyGhostPlanet")]
[OrderProcessor(typeof(OrderDestroyGhostSystem), "DestroyGhostSystem")]
[OrderProcessor(typeof(OrderDestroyTimeBubble), "DestroyTimeBubble")]
[OrderProcessor(typeof(OrderEnroll), "Enroll")]
[OrderProcessor(typeof(OrderExecuteCommandsWaitingForHomeSystem), "ExecuteCommandsWaitingForHomeSystem")]
[OrderProcessor(typeof(OrderRenamePlanet), "RenamePlanet")]
[OrderProcessor(typeof(OrderRenameStarSystem), "RenameStarSystem")]
[OrderProcessor(typeof(OrderReorganizePopulationsOnSystem), "ReorganizePopulationsOnSystem")]
[OrderProcessor(typeof(OrderSetDefaultHappinessStatusSetDefinition), "SetDefaultHappinessStatusSetDefinition")]
[OrderProcessor(typeof(OrderSetGameNodeDiscoveryStatus), "SetGameNodeDiscoveryStatus")]
[OrderProcessor(typeof(OrderSetPlanetDepletion), "SetPlanetDepletion")]
[OrderProcessor(typeof(OrderSetPopulationsSpawnPoint), "SetPopulationsSpawnPoint")]
[OrderProcessor(typeof(OrderSetShipsSpawnPoint), "SetShipsSpawnPoint")]
[OrderProcessor(typeof(OrderSetSpaceportDestination), "SetSpaceportDestination")]
[OrderProcessor(typeof(OrderSetSystemSupervisor), "SetSystemSupervisor")]
[OrderProcessor(typeof(OrderSpawnCuriosity), "SpawnCuriosity")]
[OrderProcessor(typeof(OrderSpawnImprovement), "SpawnImprovement")]
[OrderProcessor(typeof(OrderSpawnTraitorPopulation), "SpawnTraitorPopulation")]
[OrderProcessor(typeof(OrderSwapColonizedStarSystemOwner), "SwapColonizedStarSystemOwner")]
[OrderProcessor(typeof(OrderTransferPopulationFromPlanetToPlanet), "TransferPopulationFromPlanetToPlanet")]
[OrderProcessor(typeof(OrderTransferPopulationOnSystem), "TransferPopulationOnSystem")]
[OrderProcessor(typeof(OrderTransferSpaceportPopulation), "TransferSpaceportPopulation")]
[OrderProcessor(typeof(OrderTriggerStarSystemRebellion), "TriggerStarSystemRebellion")]
[OrderProcessor(typeof(OrderTurnGhostPopulationIntoTraitor), "TurnGhostPopulationIntoTraitor")]
[OrderProcessor(typeof(OrderUpdateBestSystem), "UpdateBestSystem")]
public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, System.Collections.Generic.IEnumerable<SpaceRoots>, System.Collections.IEnumerable
{
    // Fields
    private static object[] assimilationThresholdFormulaTokens;
    // Created on first read of ColonizedStarSystems and then reused; the wrapper is a view over
    // starSystems, so it tracks later additions and removals without being rebuilt.
    private System.Collections.ObjectModel.ReadOnlyCollection<ColonizedStarSystem> cachedColonizedStarSystems;
    private List<Cyrotor.StaticString> assimilatedPopulationForAI = new List<Cyrotor.StaticString>();
    // Systems the empire currently holds; ColonizedStarSystems, the assimilation removal loop and
    // the GUID-free enumerations read from here.
    private readonly List<ColonizedStarSystem> starSystems = new List<ColonizedStarSystem>();
    // Set by ColonizeHome when the empire cannot colonize, so a home system is still owed later.
    private bool needsAHomeSystem;
    // Systems the empire has lost; AllColonizedStarSystems yields them after the held ones, so
    // refreshes such as the one after assimilation reach them too.
    private readonly List<ColonizedStarSystem> starSystemsLost = new List<ColonizedStarSystem>();
    private int lastDisplacementTurn = -1;
    private List<Cyrotor.StaticString> colonizedPlanetTypes = new List<Cyrotor.StaticString>();
    private List<DisplacementEffect> displacementEffects = new List<DisplacementEffect>();
    private List<Cyrotor.StaticString> allDisplaceSpecialNodeTypes = new List<Cyrotor.StaticString>();
    private GameEntityGUID bestSystemGUID;
    // Lazily filled by the BestSystemDescriptor getter from the descriptor database.
    private Cyrotor.Unity.Simulation.SimulationDescriptor bestSystemDescriptor;
    private int[] discoveryMilestones;
    private System.Collections.Generic.Dictionary<GameNode, EntityExploration.State> nodeExplorationStates;
    private System.Collections.Generic.Dictionary<EntityExploration.State, int> nodeExplorationStatesProgress;
    private bool revealWormholesProcessed;
    private readonly System.Collections.Generic.Dictionary<Cyrotor.StaticString, Population> populationsByAffinity = new System.Collections.Generic.Dictionary<Cyrotor.StaticString, Population>();
    private System.Collections.Generic.Dictionary<Cyrotor.StaticString, System.Collections.Generic.List<int>> populationCollectionBonusThresholdsNotified = new System.Collections.Generic.Dictionary<Cyrotor.StaticString, System.Collections.Generic.List<int>>();
    private System.Collections.Generic.List<QuestEffect> questEffectsAffectingPopulation = new System.Collections.Generic.List<QuestEffect>();
    private List<GameEntityGUID> serializableQuestEffectsAffectingPopulation = new List<GameEntityGUID>();
    private System.Collections.Generic.List<GameEntityGUID> starSystemGuids;
    private System.Collections.Generic.List<GameEntityGUID> starSystemsLostGuids;
    private List<TraitorPopulation> traitorsCache = new List<TraitorPopulation>();
    private SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
    private int notificationTimeBubbleUnusedPeriod = 1;
    private System.Collections.Generic.Dictionary<string, int> timeBubbleStockByName;
    private List<SpaceRoots> roots = new List<SpaceRoots>();
    private System.Collections.Generic.List<GameEntityGUID> rootedNodesGuids;
    private System.Collections.Generic.List<GameEntityGUID> lostRootsConnectivitySystemIDs = new System.Collections.Generic.List<GameEntityGUID>();
    private GameEntityGUID serializeHomeSystemNodeGUID;
    private uint versionNumber;
    private object[] influenceConversionGainNoneFormulaTokens;
    private object[] influenceConversionGainOwnerFormulaTokens;
    private object[] influenceConversionGainFriendFormulaTokens;
    private object[] influenceConversionGainNeutralFormulaTokens;
    private object[] influenceConversionGainFoeFormulaTokens;
    private object[] influenceConversionLifeforceFormulaTokens;
    private int delayBetweenInfluenceEvents;
    private object[] enrollInfluenceCostFormulaTokens;
    private object[] enrollGrowthCostFormulaTokens;
    private object[] manpowerGainFormulaTokens;
    private static object[] growthFormulaTokens;
    private static Cyrotor.Unity.Framework.InterpreterContext growthInterpreterContext;
    private static object[] planetScoreFormulaTokens;
    private static Cyrotor.Unity.Framework.InterpreterContext planetScoreInterpreterContext;
    private static Cyrotor.Unity.Simulation.SimulationDescriptor majorPopulationDescriptor;
    private static Cyrotor.Unity.Simulation.SimulationDescriptor nonMajorPopulationDescriptor;
    private static object[] rebellionTriggerProbabilityFormulaTokens;
    private float rebellionValue;
    private bool shouldTriggeRebellion;
    private ReadOnlyCollection<SpaceRoots> readOnlyRoots;
    private int turnsSinceTimeBubbleIdle;
    private List<TimeBubble> timeBubbles = new List<TimeBubble>();
    // Shared scratch context for formula evaluation; callers lock on it and clear it first,
    // because registered values from an earlier evaluation would otherwise leak into the next one.
    private Cyrotor.Unity.Framework.InterpreterContext interpreterContext = new Cyrotor.Unity.Framework.InterpreterContext();
    private System.Collections.Generic.List<GameEntityGUID> pendingDecolonizations = new System.Collections.Generic.List<GameEntityGUID>();
    private System.Collections.Generic.List<GameEntityGUID> pendingAutoUpgrades = new System.Collections.Generic.List<GameEntityGUID>();
    private System.Collections.Generic.List<FailureInfo> failureInfoCache = new System.Collections.Generic.List<FailureInfo>();
    private PopulationLossResourceGainDefinition[] populationLossResourceGainDefinitions;
    private ReadOnlyCollection<TimeBubble> cachedTimeBubbles;
    private DepartmentOfIndustry departmentOfIndustry;
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private DepartmentOfScience departmentOfScience;
    private DepartmentOfForeignAffairs departmentOfForeignAffairs;
    private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;
    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;
    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepository;
    private Cyrotor.WeakReference<IPositioningService> positioningService;
    private Cyrotor.WeakReference<Cyrotor.Unity.Game.IGameService> gameService;
    private Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> eventService;
    private Cyrotor.WeakReference<IEndTurnService> endTurnService;
    private Cyrotor.WeakReference<IEternalImprovementManagementService> eternalService;
    private Cyrotor.WeakReference<ITimeBubbleRepositoryService> timeBubbleRepositoryService;
    private Cyrotor.Unity.Simulation.SimulationObjectWrapper uniques;
    private bool superColonizationWasFree = true;
    private Empire[] majorEmpires;
    private Cyrotor.Unity.Simulation.SimulationObjectWrapper lostSystemsSimulationWrapper;

    public DepartmentOfTheInterior(Empire empire) : base(empire)
    {
    }

    // Events
    public event System.Action PopulationAssimilated;
    public event System.ComponentModel.CollectionChangeEventHandler ColonizedStarSystemCollectionChange;
    public event System.EventHandler BestSystemChanged;

    // Properties
    public List<Cyrotor.StaticString> AssimilatedPopulationAffinities { get; private set; }

    // Hands out the backing list itself, so changes made by the caller are seen by this
    // department.
    public List<Cyrotor.StaticString> AssimilatedPopulationAffinitiesForAI
    {
        get {
            return assimilatedPopulationForAI;
        }
    }

    public float AssimilationPopulationThreshold { get; private set; }
    public float AssimilationPopulationNextThreshold { get; private set; }

    // Linear search of the assimilated affinity list, which stays short because each affinity can
    // be added only once.
    public bool HasAssimilatedPopulation(Cyrotor.StaticString affinity)
    {
        return AssimilatedPopulationAffinities.Contains(affinity);
    }

    // Assimilation needs a gene hunter empire, an affinity not yet assimilated and not the
    // faction's own major affinity. If the empire already holds that population it must not be
    // invincible; an affinity the empire holds no population of passes.
    public bool CanAssimilatePopulation(Cyrotor.StaticString affinity)
    {
        if (!empire.HasGeneHunter) {
            return false;
        }
        if (HasAssimilatedPopulation(affinity)) {
            return false;
        }
        if (empire.Faction.MajorPopulationAffinity.Affinity == affinity) {
            return false;
        }
        Population populationByAffinity = GetPopulationByAffinity(affinity);
        if (populationByAffinity != null) {
            return !populationByAffinity.PopulationDefinition.IsInvincible;
        }
        return true;
    }

    // The integer count is compared with a float threshold, so a threshold of 3.5 needs 4 units;
    // an affinity missing from the dictionary counts as 0.
    public bool HasEnoughPopulationForAssimilation(Cyrotor.StaticString affinity)
    {
        int affinityPopulationCount = (PopulationsByAffinity.ContainsKey(affinity) ? PopulationsByAffinity[affinity].Count : 0);
        return affinityPopulationCount >= AssimilationPopulationThreshold;
    }

    // Callers should check CanAssimilatePopulation and HasEnoughPopulationForAssimilation first;
    // the assert only guards against adding the same affinity twice.
    private void AssimilatePopulation(Cyrotor.StaticString assimilatedAffinity)
    {
        Game.Assert(!AssimilatedPopulationAffinities.Contains(assimilatedAffinity), "{0} has already been assimilated", new object[] {
            assimilatedAffinity
        });
        // Removes one unit per pass until the threshold is consumed. A fractional threshold rounds
        // up in practice: 2.5 takes three passes (2.5, 1.5, 0.5) and removes three units.
        for (float unitsLeftToRemove = AssimilationPopulationThreshold; unitsLeftToRemove > 0f; ) {
            // Re-sorted on every pass because each removal changes counts, so units always come
            // from the currently most populated system that still holds the affinity.
            ColonizedStarSystem[] source = ColonizedStarSystems.OrderByDescending(starSystem => starSystem.PopulationCount).ToArray();
            bool removedUnit = false;
            foreach (ColonizedStarSystem current in source) {
                Population population = current.GetPopulationByAffinity(assimilatedAffinity);
                if (population != null && population.Count > 0) {
                    // The -1 call is treated as taking one unit of the affinity off this system,
                    // which is why exactly 1 is subtracted from the remaining amount.
                    TransferPopulationOnStarSystem(current, assimilatedAffinity, -1, true, null, false, null);
                    unitsLeftToRemove -= 1f;
                    removedUnit = true;
                    break;
                }
            }
            // When no system holds the affinity any more, the error is logged and the remaining
            // amount is forced negative to leave the loop; assimilation still completes with fewer
            // units removed.
            if (!removedUnit) {
                Game.LogError("Can't find any star system with population {0}", new object[] {
                    assimilatedAffinity
                });
                unitsLeftToRemove = -1f;
            }
        }
        // Added only after removal so the loop above still treats the affinity as an ordinary
        // population.
        AssimilatedPopulationAffinities.Add(assimilatedAffinity);
        foreach (System.Collections.Generic.KeyValuePair<Cyrotor.StaticString, Population> pair in PopulationsByAffinity) {
            pair.Value.RefreshAssimilation(empire);
        }
        // Walks lost systems as well as held ones, so every system's population relations reflect
        // the new assimilation.
        foreach (ColonizedStarSystem current3 in AllColonizedStarSystems) {
            current3.RefreshPopulationsRelationToEmpire();
        }
        // Recomputed after the add, so the threshold now uses the increased assimilated count; the
        // event service is notified before the C# event fires.
        ComputeAssimilationThreshold();
        eventService.Target.Notify(new EventPopulationAssimilated(empire, assimilatedAffinity));
        if (this.PopulationAssimilated != null) {
            this.PopulationAssimilated();
        }
    }

    // Evaluates the registry formula twice: once with the current assimilated count for the
    // current threshold and once with the count plus one for the next threshold. With 2 affinities
    // assimilated, it yields f(2) and f(3).
    private void ComputeAssimilationThreshold()
    {
        string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(AssimilationThresholdFormulaRegistryKey);
        // Tokens are cached in a static field on first use and shared by every instance; later
        // registry values are read but not re-tokenized.
        if (assimilationThresholdFormulaTokens == null) {
            assimilationThresholdFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(value);
        }
        lock (interpreterContext) {
            interpreterContext.Clear();
            interpreterContext.Register("AssimilatedPopulationsCount", AssimilatedPopulationAffinities.Count);
            interpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, empire.SimulationObject);
            // If evaluation throws, the exception is logged and the properties keep their previous
            // values, or only the current threshold is updated when the second evaluation fails.
            try {
                AssimilationPopulationThreshold = (float)Cyrotor.Unity.Framework.Interpreter.Execute(assimilationThresholdFormulaTokens, interpreterContext);
                interpreterContext.Register("AssimilatedPopulationsCount", AssimilatedPopulationAffinities.Count + 1);
                AssimilationPopulationNextThreshold = (float)Cyrotor.Unity.Framework.Interpreter.Execute(assimilationThresholdFormulaTokens, interpreterContext);
            } catch (System.Exception exception) {
                Game.LogException(exception);
            }
        }
    }

    // Lazily yields held systems and then lost ones. Indexed access rather than foreach means the
    // lists can change during enumeration without an exception, and the count is re-read on every
    // step.
    public System.Collections.Generic.IEnumerable<ColonizedStarSystem> AllColonizedStarSystems
    {
        get {
            {
                int index = 0;
                while (index < this.starSystems.Count) {
                    yield return this.starSystems[index];
                    index++;
                }
            }
            {
                int index = 0;
                while (index < this.starSystemsLost.Count) {
                    yield return this.starSystemsLost[index];
                    index++;
                }
            }
        }
    }

    // Enumerates both lists on each call and skips null entries, so it can be lower than the sum
    // of the two list sizes.
    public int AllColonizedStarSystemsCount
    {
        get {
            int nonNullSystemCount = 0;
            foreach (ColonizedStarSystem current in AllColonizedStarSystems) {
                if (current != null) {
                    nonNullSystemCount++;
                }
            }
            return nonNullSystemCount;
        }
    }

    public ReadOnlyCollection<ColonizedStarSystem> ColonizedStarSystems
    {
        get {
            return this.cachedColonizedStarSystems ?? (this.cachedColonizedStarSystems = this.starSystems.AsReadOnly());
        }
    }

    // Mothership empires and empires whose runtime type is exactly PirateEmpire cannot colonize; a
    // subclass of PirateEmpire would pass this exact type comparison.
    public bool CanColonize
    {
        get {
            return !empire.HasMotherships && !(empire.GetType() == typeof(PirateEmpire));
        }
    }

    public bool HasGhostSystems
    {
        get {
            return empire.HasGhostSystems;
        }
    }

    // The simulation property is rounded and must equal exactly 1, so 0.9 counts as enabled but
    // 0.4 or 2 do not.
    public bool CanBuyOutposts
    {
        get {
            return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.CanBuyoutOutposts)) == 1;
        }
    }

    public bool CanBuyAllOutposts
    {
        get {
            return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.CanBuyoutAllOutposts)) == 1;
        }
    }

    public bool HasSuperColonizer
    {
        get {
            return empire.HasSuperColonizer;
        }
    }

    public HappinessStatusSetDefinition DefaultColonizedStarSystemHappinessStatusSet { get; set; }

    public System.Collections.Generic.List<FactionTrait.Command> CommandsWaitingForHomeSystem { get; private set; }

    public ColonizedStarSystem BestSystem { get; private set; }

    // If the lookup fails the error is logged and null is returned; because the field stays null,
    // the next access tries the database again.
    private Cyrotor.Unity.Simulation.SimulationDescriptor BestSystemDescriptor
    {
        get {
            if (this.bestSystemDescriptor == null) {
                IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> database = Cyrotor.Unity.Framework.Databases.GetDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(false);
                Game.AssertNotNull(database);
                if (!database.TryGetValue(BestSystemDescriptorReference, out this.bestSystemDescriptor)) {
                    Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[] {
                        BestSystemDescriptorReference
                    });
                }
            }
            return this.bestSystemDescriptor;
        }
    }

    // Reuses the GUIDs of entities that already exist at the planet's node and generates the rest.
    // Only systems whose ghost state matches the request are considered. The empire's own matching
    // system supplies the system GUID, and a planet GUID is taken from whichever matching system,
    // of any empire, first has the planet colonized. The return value is always true.
    public bool GetOrGenerateGUIDsForColonization(Planet planet, StarSystemState state, out GameEntityGUID colonizedStarSystemGUID, out GameEntityGUID colonizedPlanetGUID, out GameEntityGUID hangarGUID, out GameEntityGUID propagandaGUID)
    {
        ColonizedStarSystem colonizedStarSystem = null;
        colonizedStarSystemGUID = GameEntityGUID.Zero;
        colonizedPlanetGUID = GameEntityGUID.Zero;
        hangarGUID = GameEntityGUID.Zero;
        propagandaGUID = GameEntityGUID.Zero;
        bool isGhostRequest = state == StarSystemState.Ghost;
        // If the empire owns several matching systems at this position, the last one enumerated
        // wins.
        foreach (ColonizedStarSystem current in this.colonizedStarSystemRepository.Target.GetValues(planet.StarSystemNode.NodePosition)) {
            bool isGhostSystem = current.State == StarSystemState.Ghost;
            if (isGhostRequest == isGhostSystem) {
                if (current.Empire == this.empire) {
                    colonizedStarSystem = current;
                }
                if (!colonizedPlanetGUID.IsValid) {
                    ColonizedPlanet colonizedPlanet = current.GetColonizedPlanet(planet);
                    if (colonizedPlanet != null) {
                        colonizedPlanetGUID = colonizedPlanet.GUID;
                    }
                }
            }
        }
        // A new system gets fresh system and hangar GUIDs; an existing system keeps its GUID and
        // only gets a new hangar GUID when the defense department has no hangar for it.
        if (colonizedStarSystem == null) {
            colonizedStarSystemGUID = gameEntityRepository.Target.GenerateGUID();
            Game.Assert(colonizedStarSystemGUID.IsValid, "GUID generation failed");
            hangarGUID = gameEntityRepository.Target.GenerateGUID();
            Game.Assert(hangarGUID.IsValid, "GUID generation failed");
        } else {
            colonizedStarSystemGUID = colonizedStarSystem.GUID;
            DepartmentOfDefense agency = this.empire.GetAgency<DepartmentOfDefense>();
            if (agency.GetHangar<ColonizedStarSystem>(colonizedStarSystem) == null) {
                hangarGUID = this.gameEntityRepository.Target.GenerateGUID();
                Game.Assert(hangarGUID.IsValid, "GUID generation failed");
            }
        }
        if (!colonizedPlanetGUID.IsValid) {
            colonizedPlanetGUID = this.gameEntityRepository.Target.GenerateGUID();
            Game.Assert(colonizedPlanetGUID.IsValid, "GUID generation failed");
        }
        // The propaganda GUID is generated only for a new system and stays Zero when an owned
        // system is reused.
        if (colonizedStarSystem == null) {
            propagandaGUID = this.gameEntityRepository.Target.GenerateGUID();
            Game.Assert(propagandaGUID.IsValid, "GUID generation failed");
        }
        return true;
    }

    // Sets the home node before the colonize check, so the home node is recorded even for empires
    // that cannot colonize; those only set needsAHomeSystem and return false.
    public bool ColonizeHome(Planet planet, GameEntityGUID colonizedStarSystemGUID, GameEntityGUID colonizedPlanetGUID, GameEntityGUID hangarGUID, ColonizationContext context)
    {
        SetHomeSystemNode(planet.StarSystemNode);
        if (CanColonize) {
            // The major population arrives with the faction's starting count. Minor starting
            // populations are built only when the faction defines any, otherwise null is passed
            // on.
            TransitingPopulation transitingPopulation = new TransitingPopulation(empire.Faction.MajorPopulationAffinity.Count, empire.Faction.MajorPopulationAffinity.Affinity, true);
            TransitingPopulation[] minorStartingPopulations = null;
            if (empire.Faction.MinorPopulationAffinities != null) {
                minorStartingPopulations = new TransitingPopulation[empire.Faction.MinorPopulationAffinities.Length];
                for (int i = 0; i < empire.Faction.MinorPopulationAffinities.Length; i++) {
                    Faction.StartingPopulation startingPopulation = empire.Faction.MinorPopulationAffinities[i];
                    minorStartingPopulations[i] = new TransitingPopulation(startingPopulation.Count, startingPopulation.Affinity, false);
                }
            }
            if (ColonizePlanetAndStarSystem(planet, colonizedStarSystemGUID, colonizedPlanetGUID, hangarGUID, transitingPopulation, StarSystemState.Colony, minorStartingPopulations, context, true)) {
                HomeSystem.SetFullOwnership(true);
                if (CanUseRoots()) {
                    SpaceRoots spaceRoots = planet.StarSystemNode.Roots;
                    spaceRoots.BindAndComplete(empire);
                }
                // Queued faction trait commands run only where a server controller exists, but the
                // queue is cleared on every peer so nothing runs twice. A failed colonization
                // returns before this point and leaves the queue intact.
                if (empire.PlayerControllers.Server != null) {
                    for (int j = 0; j < CommandsWaitingForHomeSystem.Count; j++) {
                        Game.ServerExecuteFactionTraitCommand(empire, CommandsWaitingForHomeSystem[j], false, true);
                    }
                }
                CommandsWaitingForHomeSystem.Clear();
                ShowColonizationVideo(planet.ColonizedPlanet);
                return true;
            }
            return false;
        }
        needsAHomeSystem = true;
        return false;
    }

    // Returns null when any GUID is Zero, when no planet GUIDs are given, or when a non-lost
    // system already sits on the node. The out empire is null unless a decaying system was found
    // at the node.
    public ExploitedStarSystem CreateExploitedStarSystem(StarSystemNode node, Mothership mothership, GameEntityGUID systemGuid, GameEntityGUID hangarGUID, GameEntityGUID[] planetsGUID, out Empire decayingSystemOwnerEmpire)
    {
        decayingSystemOwnerEmpire = null;
        IColonizedStarSystemRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        if (systemGuid == GameEntityGUID.Zero || hangarGUID == GameEntityGUID.Zero || planetsGUID.Length == 0) {
            Cyrotor.Diagnostics.LogError("Exploited star system creation failed because the provided GUIDs are not valid");
            return null;
        }
        ColonizedStarSystem starSystem = GetStarSystem(node.NodePosition, true);
        if (starSystem != null && starSystem.State != StarSystemState.Lost) {
            Game.LogError("There already is a ColonizedStarSystem on this node.", new object[0]);
            return null;
        }
        ExploitedStarSystem exploitedStarSystem = new ExploitedStarSystem(systemGuid, empire, node, mothership);
        InitializeColonizedStarSystem(exploitedStarSystem, hangarGUID);
        int planetGuidIndex = 0;
        // Planet GUIDs are consumed in order, one per uncolonized planet this empire can colonize.
        // With three such planets and two GUIDs only the first two are colonized; extra GUIDs are
        // left unused.
        for (int i = 0; i < node.Planets.Count; i++) {
            Planet planet = node.Planets[i];
            if (!planet.IsColonized && planet.IsColonizable(empire, null)) {
                ColonizeExploitedStarSystemPlanet(planetsGUID[planetGuidIndex], exploitedStarSystem, planet, mothership);
                planetGuidIndex++;
                if (planetGuidIndex == planetsGUID.Length) {
                    break;
                }
            }
        }
        empire.Refresh(false);
        node.NotifyColonizationChanged();
        node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, exploitedStarSystem);
        IColonizedStarSystemRepositoryService service2 = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        // Any system on the node that is decaying has its decay cause reassigned to this empire.
        // The previous cause is reported through the out parameter, and if several systems decay
        // the last one enumerated is reported.
        foreach (ColonizedStarSystem current in service2.GetValues(node.NodePosition)) {
            if (current.IsInDecay) {
                decayingSystemOwnerEmpire = current.EmpireWhoCausedDecay;
                current.SetEmpireWhoCausedDecay(empire, empire, true);
            }
        }
        exploitedStarSystem.RefreshHappinessStatus(false);
        return exploitedStarSystem;
    }

    // Builds, binds, registers and loads the colonized planet before adding it to the system, then
    // records the new planet type and notifies the galaxy. Populations are copied only when the
    // owner holds any.
    public ColonizedPlanet ColonizeExploitedStarSystemPlanet(GameEntityGUID colonizedPlanetGUID, ExploitedStarSystem exploitedStarSystem, Planet planet, IPopulationOwner<Population> populationOwner)
    {
        ColonizedPlanet colonizedPlanet = new ColonizedPlanet(colonizedPlanetGUID, exploitedStarSystem, planet);
        colonizedPlanet.Bind(exploitedStarSystem, true);
        gameEntityRepository.Target.Register(colonizedPlanet);
        colonizedPlanet.Load();
        exploitedStarSystem.AddColonizedPlanet(colonizedPlanet);
        AddColonizedPlanetTypesFromSystem(exploitedStarSystem);
        ((global::Game)gameService.Target.Game).Galaxy.NotifyPlanetColonization(empire, planet);
        if (populationOwner.PopulationCount > 0 && populationOwner.PopulationsByAffinity.Count > 0) {
            List<TransitingPopulation> populationsToCopy = new List<TransitingPopulation>();
            int movablePopulationCount = 0;
            // Unmovable populations are skipped and stay out of the movable total used for
            // scaling.
            foreach (System.Collections.Generic.KeyValuePair<Cyrotor.StaticString, Population> current in populationOwner.PopulationsByAffinity) {
                if (!current.Value.IsUnmovable) {
                    populationsToCopy.Add(new TransitingPopulation(current.Value.Affinity, current.Value.Count, false));
                    movablePopulationCount += current.Value.Count;
                }
            }
            float maxPopulation = colonizedPlanet.MaxPopulation;
            // When movable units exceed the planet's capacity, each affinity is scaled by the same
            // factor and rounded on its own. With a capacity of 4 and three affinities of 2 units
            // each, the factor is 0.667 and each gets 1, giving 3 in total; rounding can therefore
            // land below or above the capacity.
            if (maxPopulation < (float)movablePopulationCount) {
                float populationScale = maxPopulation / (float)movablePopulationCount;
                for (int i = 0; i < populationsToCopy.Count; i++) {
                    int increment = Mathf.RoundToInt((float)populationsToCopy[i].Count * populationScale);
                    exploitedStarSystem.AddPopulationOnPlanet(populationsToCopy[i].Affinity, increment, colonizedPlanet, false);
                }
            } else {
                for (int j = 0; j < populationsToCopy.Count; j++) {
                    exploitedStarSystem.AddPopulationOnPlanet(populationsToCopy[j].Affinity, populationsToCopy[j].Count, colonizedPlanet, false);
                }
            }
            // Traitors from the mothership are placed after the regular populations, and the
            // planet refresh then comes last so it sees both.
            exploitedStarSystem.Mothership.AddTraitorsOnColonizedPlanet(colonizedPlanet);
            colonizedPlanet.Refresh(false);
        }
        return colonizedPlanet;
    }
}
