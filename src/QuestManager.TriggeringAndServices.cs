/*
 * The quest system's manager. On the host it hears game events, runs the QuestExecutable of each
 * running quest on linked events, and starts new quests and tutorials on triggering events and at
 * each turn begin. Everything it does goes out as orders through the server player controller.
 * Game server state changes drive the per-turn work, while executionLocked and queuedEvents keep
 * event handling from nesting inside a running execution. It also serves as the repository of
 * quests, quest effects and markers, registering them with the game entity repository. LoadGame
 * relies on what Ignite set up, and Update does nothing until LoadGame has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;

public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
    /// <summary>
    /// Every quest the game knows, keyed by its GUID as a ulong. There is one Quest per participant
    /// empire, so an instance shared by three empires has three entries with the same
    /// QuestInstanceID.
    /// </summary>
    private readonly Dictionary<ulong, Quest> quests = new Dictionary<ulong, Quest>();

    /// <summary>
    /// Running copies keyed by quest instance ID. BeginQuest adds them and saves restore them.
    /// Unregister(QuestExecutable) removes one when its quest ends or is cancelled.
    /// </summary>
    private readonly Dictionary<ulong, QuestExecutable> questExecutables = new Dictionary<ulong, QuestExecutable>();

    /// <summary>
    /// Active effects keyed by effect GUID. The entity each effect acts on is kept in
    /// questEffectContexts under the same key.
    /// </summary>
    private readonly Dictionary<ulong, QuestEffect> questEffects = new Dictionary<ulong, QuestEffect>();

    /// <summary>
    /// Markers grouped by the GUID of the entity they point at.
    /// </summary>
    private readonly Dictionary<ulong, List<QuestMarker>> questMarkersByTarget = new Dictionary<ulong, List<QuestMarker>>();

    private readonly Dictionary<StaticString, object> variableSerializers = new Dictionary<StaticString, object>();

    /// <summary>
    /// Per sub-category, the current triggering probability of each empire, indexed by empire index.
    /// </summary>
    private readonly Dictionary<StaticString, float[]> subCategoryTriggeringProbabilities = new Dictionary<StaticString, float[]>();

    /// <summary>
    /// Per sub-category, whether each empire (by index) may currently get a quest of it.
    /// </summary>
    private readonly Dictionary<StaticString, bool[]> subCategoryEligibilities = new Dictionary<StaticString, bool[]>();

    /// <summary>
    /// Instance IDs that BeginQuest queued for a first run with no event; Update drains them.
    /// </summary>
    private readonly List<ulong> questsPendingExecution = new List<ulong>();

    private readonly List<ulong> questsPendingCleanup = new List<ulong>();

    /// <summary>
    /// Definition and empire pairs already tried at a turn begin, each packed into one ulong. The
    /// set is emptied on each new turn.
    /// </summary>
    private readonly HashSet<ulong> questsCheckedThisTurn = new HashSet<ulong>();

    /// <summary>
    /// Triggers handed over by executions. Each waits for its turn and, when processing is
    /// filtered, for the quest instance it is linked to.
    /// </summary>
    private readonly List<QuestQuestTrigger> pendingQuestTriggers = new List<QuestQuestTrigger>();

    /// <summary>
    /// Events raised while execution was locked. HandleEvent or UnlockExecution replays them in the
    /// order they arrived.
    /// </summary>
    private readonly List<Cyrotor.Unity.Event.GameEvent> queuedEvents = new List<Cyrotor.Unity.Event.GameEvent>();

    /// <summary>
    /// Shared by every probability formula. It is cleared, and the empire's simulation object
    /// registered as context, before each evaluation.
    /// </summary>
    private readonly InterpreterContext interpreterContext = new InterpreterContext();

    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepositoryService;

    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;

    private Cyrotor.WeakReference<IEndTurnService> endTurnService;

    private Cyrotor.WeakReference<IQuestManagementService> questManagementService;

    private Cyrotor.WeakReference<IPositioningService> positioningService;

    /// <summary>
    /// The type of the game server's current state, recorded on each state change.
    /// CanTriggerQuestsNow compares it with the turn-begin and main-turn states.
    /// </summary>
    private Type currentGameServerState;

    /// <summary>
    /// -1 so that the first turn-begin state, turn 0, counts as a new turn.
    /// </summary>
    private int currentTurn = -1;

    /// <summary>
    /// Reset to 0 on each new turn on the host, and raised by each GetNextRandomSeed call.
    /// </summary>
    private ulong randomRequestId;

    /// <summary>
    /// True while HandleEvent runs quests, or between LockExecution and UnlockExecution. While set,
    /// raised events wait in queuedEvents, Update runs no pending quest and CanTriggerQuestsNow is
    /// false.
    /// </summary>
    private bool executionLocked;

    /// <summary>
    /// Read once from the session in Ignite. Off the host, raised events are ignored, and
    /// TryTriggerQuests, TryTriggerTutorials and HandleMinorFactionQuestRequest return false.
    /// </summary>
    private bool isHosting;

    /// <summary>
    /// Set as the last step of LoadGame and cleared first in Releasing. It gates both Update and
    /// CanTriggerQuestsNow.
    /// </summary>
    private bool isLoaded;

    /// <summary>
    /// Records a tutorial key change that arrived while triggering was not allowed, so Update can
    /// replay it later.
    /// </summary>
    private bool tutorialKeysDirty;

    private float cachedGameSpeedMultiplier;

    /// <summary>
    /// Event types whose Name becomes the tag that HandleEvent passes to TryTriggerQuests.
    /// </summary>
    public List<Type> QuestTriggeringEvents { get; private set; }

    /// <summary>
    /// Event types for which HandleEvent runs every running executable.
    /// </summary>
    public List<Type> QuestLinkedEvents { get; private set; }

    public IDatabase<QuestDefinition> QuestDefinitions { get; private set; }

    public IDatabase<TutorialDefinition> TutorialDefinitions { get; private set; }

    public IDatabase<QuestTriggeringProbabilityDefinition> QuestTriggeringProbabilityDefinitions { get; private set; }

    public IDatabase<QuestTriggeringMutualExclusionDefinition> QuestTriggeringMutualExclusionDefinitions { get; private set; }

    public IDatabase<Droplist> Droplists { get; private set; }

    /// <summary>
    /// The first lesser empire and the first pirate empire of the game, both set in LoadGame.
    /// </summary>
    public LesserEmpire LesserEmpire { get; private set; }

    public PirateEmpire PirateEmpire { get; private set; }

    /// <summary>
    /// The server's player controller, through which the host posts quest orders; null off the host.
    /// </summary>
    private PlayerController PlayerController { get; set; }

    /// <summary>
    /// Hooked on the first turn-begin state and unhooked in Releasing.
    /// </summary>
    private IEventService EventService { get; set; }

    private ITutorialManagementService TutorialManagementService { get; set; }

    /// <summary>
    /// Quests are triggered only once loaded, outside a quest execution, and while the server is
    /// in its turn-begin or main turn state.
    /// </summary>
    private bool CanTriggerQuestsNow
    {
        get
        {
            // For example, during a turn-end state, linked events still run quests, but no new
            // quest is triggered.
            return this.isLoaded && !this.executionLocked && (this.currentGameServerState == typeof(GameServerState_Turn_Begin) || this.currentGameServerState == typeof(GameServerState_Turn_Main));
        }
    }

    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
        // A database missing here is only logged. Later members check several of these databases
        // for null before using them.
        this.QuestDefinitions = Databases.GetDatabase<QuestDefinition>(false);
        bool databaseMissing = this.QuestDefinitions == null;
        if (databaseMissing)
        {
            Diagnostics.LogError("Failed to retrieve the database of quest definitions.");
        }
        this.TutorialDefinitions = Databases.GetDatabase<TutorialDefinition>(false);
        databaseMissing = (this.TutorialDefinitions == null);
        if (databaseMissing)
        {
            Diagnostics.LogError("Failed to retrieve the database of tutorial definitions.");
        }
        this.QuestTriggeringProbabilityDefinitions = Databases.GetDatabase<QuestTriggeringProbabilityDefinition>(false);
        databaseMissing = (this.QuestTriggeringProbabilityDefinitions == null);
        if (databaseMissing)
        {
            Diagnostics.LogError("Failed to retrieve the database of QuestTriggeringProbabilityDefinition.");
        }
        this.QuestTriggeringMutualExclusionDefinitions = Databases.GetDatabase<QuestTriggeringMutualExclusionDefinition>(false);
        databaseMissing = (this.QuestTriggeringMutualExclusionDefinitions == null);
        if (databaseMissing)
        {
            Diagnostics.LogError("Failed to retrieve the database of QuestTriggeringMutualExclusionDefinition.");
        }
        this.Droplists = Databases.GetDatabase<Droplist>(false);
        bool droplistsMissing = this.Droplists == null;
        if (droplistsMissing)
        {
            Diagnostics.LogError("Failed to retrieve the database of droplists.");
        }
        this.playerControllerRepositoryService = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        this.gameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
        this.questManagementService = Services.GetServiceWeakRef<IQuestManagementService>();
        this.positioningService = Services.GetServiceWeakRef<IPositioningService>();
        ISessionService sessionService = Services.GetService<ISessionService>();
        global::Game.AssertNotNull(sessionService);
        Session session = sessionService.Session as Session;
        this.isHosting = sessionService.Session.IsHosting;
        // Only a session with a game server feeds GameServer_StateChange. Without one, the
        // per-turn work in that handler never runs.
        bool hasGameServer = session != null && session.GameServer != null;
        if (hasGameServer)
        {
            ((IGameInterface)session.GameServer).StateChange += this.GameServer_StateChange;
        }
        global::Game.AssertNotNull(this.playerControllerRepositoryService);
        global::Game.AssertNotNull(this.gameEntityRepositoryService);
        global::Game.AssertNotNull(this.endTurnService);
        global::Game.AssertNotNull(this.questManagementService);
        global::Game.AssertNotNull(this.positioningService);
        // The event type lists exist from here on. HandleEvent still checks them for null before
        // use.
        this.RegisterQuestEvents();
        yield break;
    }

    public override IEnumerator Load(Archive archive)
    {
        yield return base.Load(archive);
        // Snapshot the values so quests whose definition no longer exists can be removed from the
        // dictionary while iterating.
        List<Quest> questList = new List<Quest>(this.quests.Values);
        for (int i = 0; i < questList.Count; i++)
            {
                Quest quest = questList[i];
                if (quest.QuestDefinition != null)
                {
                    // The quest is registered with the entity repository before its own Load runs.
                    this.gameEntityRepositoryService.Target.Register(quest);
                    quest.Load();
                }
                else
                {
                    // A quest whose definition is missing cannot be loaded; it is dropped rather
                    // than registered.
                    this.quests.Remove((ulong)quest.GUID);
                }
            }
        // Effects come back from the save together with their contexts, which questEffectContexts
        // holds under the same GUID keys.
        foreach (KeyValuePair<ulong, QuestEffect> item in this.questEffects)
        {
            this.gameEntityRepositoryService.Target.Register(item.Value);
        }
        yield break;
    }

    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        // Only the host gets the server player controller. Elsewhere PlayerController stays null,
        // and PostOrder logs and drops every order.
        if (this.isHosting)
        {
            IPlayerControllerRepositoryControl playerControllerRepositoryControl = this.playerControllerRepositoryService.Target as IPlayerControllerRepositoryControl;
            global::Game.AssertNotNull(playerControllerRepositoryControl);
            this.PlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
        }
        foreach (List<QuestMarker> markers in this.questMarkersByTarget.Values)
        {
            // Iterates backwards so RemoveAt(i) does not skip the next marker.
            for (int i = markers.Count - 1; i >= 0; i--)
            {
                QuestMarker marker = markers[i];
                bool success = marker.Load();
                if (success)
                {
                    this.gameEntityRepositoryService.Target.Register(marker);
                }
                else
                {
                    // A marker that fails to load is removed instead of being registered with the
                    // entity repository.
                    markers.RemoveAt(i);
                }
            }
        }
        // Global quest variables and quest executables are only restored on the hosting side.
        if (this.isHosting)
        {
            foreach (QuestVariableRepository repo in this.GlobalQuestVariables.Values)
            {
                repo.Load();
            }
            bool hasQuestCollections = this.quests != null && this.questExecutables != null;
            if (hasQuestCollections)
            {
                // Copy of the values, because entries with no definition are removed from
                // questExecutables inside the loop.
                List<QuestExecutable> executableList = new List<QuestExecutable>(this.questExecutables.Values);
                for (int j = 0; j < executableList.Count; j++)
                {
                    QuestExecutable exec = executableList[j];
                    if (exec.QuestDefinition == null)
                    {
                        this.questExecutables.Remove(exec.QuestInstanceID);
                        // The instance is queued so an OrderCleanupQuest is posted for it at the
                        // next turn begin.
                        this.questsPendingCleanup.Add(exec.QuestInstanceID);
                    }
                    else
                    {
                        // An executable read from a save comes from its private constructor, which
                        // sets isSaved. Its Load therefore binds the trees without resetting them
                        // and queues no InProgress instruction.
                        exec.Load();
                    }
                }
            }
        }
        // From here on, when an entity leaves the repository, the markers bound to it are dropped
        // as well.
        this.gameEntityRepositoryService.Target.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
        this.TutorialManagementService = Services.GetService<ITutorialManagementService>();
        if (this.TutorialManagementService != null)
        {
            this.TutorialManagementService.KeyCollectionUpdated += this.TutorialManagementService_KeyCollectionUpdated;
        }
        else
        {
            Diagnostics.LogError("Failed to retrieve the TutorialManagementService.");
        }
        LesserEmpire[] lesserEmpires = game.EnumerableLesserEmpires.ToArray<LesserEmpire>();
        // Assumes the game holds at least one lesser empire and one pirate empire; an empty
        // sequence throws here.
        this.LesserEmpire = lesserEmpires[0];
        PirateEmpire[] pirateEmpires = game.EnumerablePirateEmpires.ToArray<PirateEmpire>();
        this.PirateEmpire = pirateEmpires[0];
        this.UpdateTutorialsVisibility();
        ISessionService sessionService = Services.GetService<ISessionService>();
        global::Game.AssertNotNull(sessionService);
        // Stays 0 when random events are off, when the setting database is missing, when no
        // selected item carries the key, or when the value does not parse.
        float randomEventsProbability = 0f;
        bool randomEventsActive = sessionService.Session.GetLobbyData(LobbyData.GameSettings.WithRandomEvents, false);
        if (randomEventsActive)
        {
            IDatabase<GameSettingDefinition> gameSettingDefinitionDatabase = Databases.GetDatabase<GameSettingDefinition>(false);
            if (gameSettingDefinitionDatabase != null)
            {
                IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();
                foreach (GameSettingDefinition gameSettingDefinition in gameSettingDefinitionDatabase.GetValues())
                {
                    StaticString value = gameSettingService.GetSettingValue(gameSettingDefinition, true);
                    GameSettingDefinition.ItemDefinition itemDefinitionByName = gameSettingDefinition.GetItemDefinitionByName(value);
                    if (itemDefinitionByName != null && itemDefinitionByName.KeyValuePairs != null)
                    {
                        for (int i = 0; i < itemDefinitionByName.KeyValuePairs.Length; i++)
                        {
                            if (LobbyData.GameSettings.RandomEventsProbability == itemDefinitionByName.KeyValuePairs[i].Key)
                            {
                                // If several settings carry this key, the last one found wins; a
                                // failed parse leaves 0.
                                float.TryParse(itemDefinitionByName.KeyValuePairs[i].Value, out randomEventsProbability);
                            }
                        }
                    }
                }
            }
        }
        foreach (MajorEmpire randomEventsEmpire in base.Game.EnumerableMajorEmpires)
        {
            // Every major empire gets a base value, so the property is 0 rather than unset when
            // random events are disabled.
            randomEventsEmpire.SimulationObject.SetPropertyBaseValue("RandomEventsProbability", randomEventsProbability);
        }
        // The lobby flag is turned into a probability of 0 or 1.
        float metaplotProbability = (!sessionService.Session.GetLobbyData(LobbyData.GameSettings.MetaplotProbability, false)) ? 0f : 1f;
        foreach (MajorEmpire metaplotEmpire in base.Game.EnumerableMajorEmpires)
        {
            metaplotEmpire.SimulationObject.SetPropertyBaseValue("MetaplotProbability", metaplotProbability);
        }
        float multiplayerQuestsEventsProbability = (!sessionService.Session.GetLobbyData(LobbyData.GameSettings.MultiplayerQuestsEventsProbability, false)) ? 0f : 1f;
        foreach (MajorEmpire multiplayerQuestsEmpire in base.Game.EnumerableMajorEmpires)
        {
            multiplayerQuestsEmpire.SimulationObject.SetPropertyBaseValue("MultiplayerQuestsEventsProbability", multiplayerQuestsEventsProbability);
        }

        bool juggernautQuestEnabled = sessionService.Session.GetLobbyData(LobbyData.GameSettings.JuggernautQuestEnabled, false);
        if (!juggernautQuestEnabled)
        {
            SimulationDescriptor descriptor;
            IDatabase<SimulationDescriptor> databaseDescriptors = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
            global::Game.AssertNotNull(databaseDescriptors);
            // With the juggernaut quest disabled, every major empire swaps this descriptor in;
            // when it is missing only an error is logged.
            if (databaseDescriptors.TryGetValue("JuggernautsCanBeResearched", out descriptor))
            {
                foreach (MajorEmpire juggernautLockedEmpire in Game.EnumerableMajorEmpires)
                {
                    juggernautLockedEmpire.SwapDescriptor(descriptor);
                }
            }
            else
            {
                Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
                {
                    "JuggernautsCanBeResearched"
                });
            }
        }

        foreach (MajorEmpire refreshedEmpire in base.Game.EnumerableMajorEmpires)
        {
            // Refresh after all base values and descriptors are set, so the later probability
            // formulas read the new values.
            refreshedEmpire.Refresh(false);
        }


        IEnumerable<QuestDefinition> questDefinitions = this.QuestDefinitions;
        foreach (QuestDefinition questDefinition in questDefinitions)
        {
            // Tutorials and definitions without a sub-category have no triggering probability.
            if (!(questDefinition is TutorialDefinition) && !StaticString.IsNullOrEmpty(questDefinition.SubCategory))
            {
                QuestTriggeringProbabilityDefinition probabilityDef;
                this.QuestTriggeringProbabilityDefinitions.TryGetValue(questDefinition.SubCategory, out probabilityDef);
                // Each sub-category is filled once; a sub-category restored from a save keeps its
                // stored probabilities unless its definition no longer exists.
                if (!this.subCategoryTriggeringProbabilities.ContainsKey(questDefinition.SubCategory))
                {
                    if (probabilityDef != null)
                    {
                        // The array is sized by the total empire count but only major empires'
                        // slots are written, so indices are empire indices and other slots stay 0.
                        float[] triggeringProbabilities = new float[game.EmpiresCount];
                        foreach (MajorEmpire probabilityEmpire in base.Game.EnumerableMajorEmpires)
                        {
                            this.interpreterContext.Clear();
                            this.interpreterContext.Register(InterpreterContext.ContextName, probabilityEmpire.SimulationObject);
                            float probability = probabilityDef.GetBaseProbability(this.interpreterContext, probabilityEmpire);
                            triggeringProbabilities[probabilityEmpire.Index] = probability;
                        }
                        this.subCategoryTriggeringProbabilities[questDefinition.SubCategory] = triggeringProbabilities;
                    }
                }
                else if (probabilityDef == null)
                {
                    // Saved probabilities for a sub-category whose definition is gone are dropped.
                    this.subCategoryTriggeringProbabilities.Remove(questDefinition.SubCategory);
                }
            }
        }
        // Read from the first empire; the multiplier is assumed to be the same for all empires.
        this.cachedGameSpeedMultiplier = this.Game.Empires[0].GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // Eligibility is built after the probabilities, so each eligibility array takes the length
        // of its probability array. For example, with 8 empires each array has 8 slots, true where
        // the probability is above 0.
        this.BuildSubcategoriesEligibility();
        // Update() does nothing until this flag is set.
        this.isLoaded = true;
        yield break;
    }

    protected override void Releasing()
    {
        // Cleared first so Update() stops processing while the manager is torn down.
        this.isLoaded = false;
        // Runs while the repository reference is still set, so quests and markers are also
        // unregistered from the entity repository.
        DebugClearQuests();
        this.questsPendingExecution.Clear();
        this.QuestTriggeringEvents.Clear();
        this.QuestLinkedEvents.Clear();
        this.questEffects.Clear();
        this.variableSerializers.Clear();
        this.subCategoryTriggeringProbabilities.Clear();
        this.QuestDefinitions = null;
        this.TutorialDefinitions = null;
        this.QuestTriggeringProbabilityDefinitions = null;
        this.QuestTriggeringMutualExclusionDefinitions = null;
        this.Engine = null;
        if (this.TutorialManagementService != null)
        {
            this.TutorialManagementService.KeyCollectionUpdated -= this.TutorialManagementService_KeyCollectionUpdated;
            this.TutorialManagementService = null;
        }
        bool hasEventService = this.EventService != null;
        if (hasEventService)
        {
            this.EventService.EventRaised -= this.EventService_EventRaised;
            this.EventService = null;
        }
        bool hasGameEntityRepository = this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.Target != null;
        if (hasGameEntityRepository)
        {
            this.gameEntityRepositoryService.Target.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
            // Nulled only inside this branch; if the target is already gone the weak reference
            // stays set.
            this.gameEntityRepositoryService = null;
        }
        ISessionService sessionService = Services.GetService<ISessionService>();
        global::Game.AssertNotNull(sessionService);
        Session session = sessionService.Session as Session;
        bool hasGameServer = session != null && session.GameServer != null;
        if (hasGameServer)
        {
            ((IGameInterface)session.GameServer).StateChange -= this.GameServer_StateChange;
        }
        this.PlayerController = null;
        this.playerControllerRepositoryService = null;
        this.questManagementService = null;
        this.endTurnService = null;
        this.positioningService = null;
        this.interpreterContext.Clear();
        base.Releasing();
    }

    /// <summary>
    /// Only the host handles events. Other machines learn of quest changes through the orders the
    /// host posts.
    /// </summary>
    protected void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        bool hostsGame = this.isHosting;
        if (hostsGame)
        {
            bool isExecutionLocked = this.executionLocked;
            if (isExecutionLocked)
            {
                // While execution is locked, events are queued so quests are not executed in the
                // middle of another execution.
                this.queuedEvents.Add(e.RaisedEvent);
            }
            else
            {
                this.HandleEvent(e.RaisedEvent);
            }
        }
    }

    protected void RegisterQuestEvents()
    {
        // Types whose events can trigger new quests, unlike QuestLinkedEvents, which are events
        // that running quests react to; a type may be in both lists.
        this.QuestTriggeringEvents = new List<Type>();
        // The type's Name becomes the tag given to TryTriggerQuests. A quest definition meant to
        // start on, say, EventFleetDocked must therefore carry that name among its tags.
        this.QuestTriggeringEvents.Add(typeof(EventBattleReport));
        this.QuestTriggeringEvents.Add(typeof(EventHeroLevelup));
        this.QuestTriggeringEvents.Add(typeof(EventTechnologyUnlocked));
        this.QuestTriggeringEvents.Add(typeof(EventCuriosityDiscovered));
        this.QuestTriggeringEvents.Add(typeof(EventCuriosityDiscoveredWithFleet));
        this.QuestTriggeringEvents.Add(typeof(EventOutpostCreated));
        this.QuestTriggeringEvents.Add(typeof(EventPlanetColonized));
        this.QuestTriggeringEvents.Add(typeof(EventStarSystemNodeRevealed));
        this.QuestTriggeringEvents.Add(typeof(EventSpecialNodeRevealed));
        this.QuestTriggeringEvents.Add(typeof(EventFleetDocked));
        this.QuestTriggeringEvents.Add(typeof(EventConstructionCompleted));
        this.QuestTriggeringEvents.Add(typeof(EventPoliticsUnlocked));
        this.QuestTriggeringEvents.Add(typeof(EventLawActivated));
        this.QuestTriggeringEvents.Add(typeof(EventElectionFinished));
        this.QuestTriggeringEvents.Add(typeof(EventPopulationBoostAvailable));
        this.QuestTriggeringEvents.Add(typeof(EventLuxuryResourceAcquired));
        this.QuestTriggeringEvents.Add(typeof(EventStrategicResourceAcquired));
        this.QuestTriggeringEvents.Add(typeof(EventPirateEmpireEliminated));
        this.QuestTriggeringEvents.Add(typeof(EventObliteratorFireObserved));
        this.QuestTriggeringEvents.Add(typeof(EventUniquePlanetQuest));
        this.QuestLinkedEvents = new List<Type>();
        // HandleEvent matches with List.Contains on the event's exact runtime type, so a subclass
        // of a listed event type does not run quests.
        this.QuestLinkedEvents.Add(typeof(EventConstructionCompleted));
        this.QuestLinkedEvents.Add(typeof(EventTechnologyUnlocked));
        this.QuestLinkedEvents.Add(typeof(EventBeginTurn));
        this.QuestLinkedEvents.Add(typeof(EventEndTurn));
        this.QuestLinkedEvents.Add(typeof(EventPostEndTurn));
        this.QuestLinkedEvents.Add(typeof(EventQuestChoiceMade));
        this.QuestLinkedEvents.Add(typeof(EventColonyEstablished));
        this.QuestLinkedEvents.Add(typeof(EventPlanetColonized));
        this.QuestLinkedEvents.Add(typeof(EventColonizedStarSystemLevelChanged));
        this.QuestLinkedEvents.Add(typeof(EventOutpostCreated));
        this.QuestLinkedEvents.Add(typeof(EventMothershipAttached));
        this.QuestLinkedEvents.Add(typeof(EventStarSystemNodeDiscovered));
        this.QuestLinkedEvents.Add(typeof(EventSpecialNodeDiscovered));
        this.QuestLinkedEvents.Add(typeof(EventCuriosityDiscovered));
        this.QuestLinkedEvents.Add(typeof(EventCuriosityDiscoveredWithFleet));
        this.QuestLinkedEvents.Add(typeof(EventBattleEnded));
        this.QuestLinkedEvents.Add(typeof(EventHeroLevelup));
        this.QuestLinkedEvents.Add(typeof(EventShipLevelup));
        this.QuestLinkedEvents.Add(typeof(EventFleetDocked));
        this.QuestLinkedEvents.Add(typeof(EventShipConstructed));
        this.QuestLinkedEvents.Add(typeof(EventShipDestroyed));
        this.QuestLinkedEvents.Add(typeof(EventShipLayoutChanged));
        this.QuestLinkedEvents.Add(typeof(EventGarrisonCompositionChanged));
        this.QuestLinkedEvents.Add(typeof(EventMinorFactionRelationChanged));
        this.QuestLinkedEvents.Add(typeof(EventFleetHasInterceptedAnEnemy));
        this.QuestLinkedEvents.Add(typeof(EventPopulationGained));
        this.QuestLinkedEvents.Add(typeof(EventPopulationBoostApplied));
        this.QuestLinkedEvents.Add(typeof(EventGroundBattleOutcomeApplied));
        this.QuestLinkedEvents.Add(typeof(EventSystemGainedFromGroundBattle));
        this.QuestLinkedEvents.Add(typeof(EventQuestEffectFinished));
        this.QuestLinkedEvents.Add(typeof(EventGovernmentStarted));
        this.QuestLinkedEvents.Add(typeof(EventAnarchyStarted));
        this.QuestLinkedEvents.Add(typeof(EventLawActivated));
        this.QuestLinkedEvents.Add(typeof(EventForcedLawActivated));
        this.QuestLinkedEvents.Add(typeof(EventDiplomaticRelationChange));
        this.QuestLinkedEvents.Add(typeof(EventDiplomaticContractStateChange));
        this.QuestLinkedEvents.Add(typeof(EventLocalizedNameChanged));
        this.QuestLinkedEvents.Add(typeof(EventTutorialKeysChanged));
        this.QuestLinkedEvents.Add(typeof(EventResearchQueued));
        this.QuestLinkedEvents.Add(typeof(EventConstructionQueued));
        this.QuestLinkedEvents.Add(typeof(EventConstructionProgressed));
        this.QuestLinkedEvents.Add(typeof(EventConstructionCancelled));
        this.QuestLinkedEvents.Add(typeof(EventHeroAssigned));
        this.QuestLinkedEvents.Add(typeof(EventFleetStartedMoveToFleetAction));
        this.QuestLinkedEvents.Add(typeof(EventProbeLaunched));
        this.QuestLinkedEvents.Add(typeof(EventRecipeCreated));
        this.QuestLinkedEvents.Add(typeof(EventLawAbrogated));
        this.QuestLinkedEvents.Add(typeof(EventShipDesignCreated));
        this.QuestLinkedEvents.Add(typeof(EventElectionActionApplied));
        this.QuestLinkedEvents.Add(typeof(EventOutpostActionStarted));
        this.QuestLinkedEvents.Add(typeof(EventPopulationTransferredToSpaceport));
        this.QuestLinkedEvents.Add(typeof(EventMinorEmpireIntegrated));
        this.QuestLinkedEvents.Add(typeof(EventMinorEmpireRazed));
        this.QuestLinkedEvents.Add(typeof(EventSystemGainedFromInfluence));
        this.QuestLinkedEvents.Add(typeof(EventMinigameFinished));
        this.QuestLinkedEvents.Add(typeof(EventMinigameObjectiveSecured));
        this.QuestLinkedEvents.Add(typeof(EventShipDisbanded));
        this.QuestLinkedEvents.Add(typeof(EventPlanetTerraformed));
        this.QuestLinkedEvents.Add(typeof(EventQuestCompleted));
        this.QuestLinkedEvents.Add(typeof(EventNarrativeEventCompleted));
        this.QuestLinkedEvents.Add(typeof(EventDeedCompleted));
        this.QuestLinkedEvents.Add(typeof(EventPlanetDestroyed));
        this.QuestLinkedEvents.Add(typeof(EventTimeBubbleCreated));
        this.QuestLinkedEvents.Add(typeof(EventHeroRecruited));
        this.QuestLinkedEvents.Add(typeof(EventSystemDecolonized));
        this.QuestLinkedEvents.Add(typeof(EventFleetUsedPortal));
        this.QuestLinkedEvents.Add(typeof(EventTutorial_FleetsSelected));
        this.QuestLinkedEvents.Add(typeof(EventTutorial_IngredientSelectedForRecipe));
        this.QuestLinkedEvents.Add(typeof(EventTutorial_ElectionStepValidated));
        this.QuestLinkedEvents.Add(typeof(EventTutorial_AdvancedBattleSetupElementSelected));
        this.QuestLinkedEvents.Add(typeof(EventTutorial_DisplayedTutorialChanged));
        this.QuestLinkedEvents.Add(typeof(EventTutorial_TechnologySelected));
        this.QuestLinkedEvents.Add(typeof(EventTutorial_SimpleActionExecuted));
        this.QuestLinkedEvents.Add(typeof(EventTutorialPageOpened));
        this.QuestLinkedEvents.Add(typeof(EventObliteratorVictimReport));
        this.QuestLinkedEvents.Add(typeof(EventObliteratorAttackReport));
        this.QuestLinkedEvents.Add(typeof(EventJuggernautSpecialized));
        this.QuestLinkedEvents.Add(typeof(EventHackingOperationNodeStepComplete));
        this.QuestLinkedEvents.Add(typeof(EventTraitorSpawned));
        this.QuestLinkedEvents.Add(typeof(EventHackingOperationStarted));
        this.QuestLinkedEvents.Add(typeof(EventFleetInvisibilityChanged));
    }

    #region simulation
    /// <summary>
    /// Runs the quests begun since the last Update, each with a null event, then replays a deferred
    /// tutorial key change once triggering is allowed.
    /// </summary>
    protected void Update()
    {
        bool isGameLoaded = isLoaded;
        if (isGameLoaded)
        {
            bool isExecutionUnlocked = !this.executionLocked;
            if (isExecutionUnlocked)
            {
                // Loops until the pending list stays empty, because executing quests can queue
                // further pending quests.
                while (this.questsPendingExecution.Count > 0)
                {
                    List<QuestExecutable> pendingExecutables = new List<QuestExecutable>();
                    for (int i = 0; i < this.questsPendingExecution.Count; i++)
                    {
                        ulong questId = this.questsPendingExecution[i];
                        QuestExecutable exec;
                        bool hasExecutable = this.questExecutables.TryGetValue(questId, out exec);
                        // Ids whose executable has been unregistered are skipped.
                        if (hasExecutable)
                        {
                            pendingExecutables.Add(exec);
                        }
                    }
                    // Cleared before executing so anything queued during execution runs on the
                    // next pass of the while loop.
                    this.questsPendingExecution.Clear();
                    // With a null event, decorators waiting on a typed event stay Running, and
                    // only steps that need no event can move on.
                    this.ExecuteQuests(pendingExecutables, null);
                }
            }
            // Tutorial key changes received while quests could not be triggered are replayed here
            // once triggering is allowed.
            bool shouldTriggerTutorials = tutorialKeysDirty && CanTriggerQuestsNow;
            if (shouldTriggerTutorials)
            {
                this.tutorialKeysDirty = false;
                this.OnTutorialKeysChanged();
            }
        }
    }

    /// <summary>
    /// Raises each empire's stored probability by its refill per turn, capped at the base
    /// probability. Example: stored 0.2, refill 0.1, base 0.25 gives 0.25, not 0.3.
    /// </summary>
    private void UpdateTriggeringProbabilities()
    {
        // Only major empires are refilled; the slots of other empires keep their values.
        MajorEmpire[] empires = this.Game.EnumerableMajorEmpires.ToArray<MajorEmpire>();
        foreach (KeyValuePair<StaticString, float[]> kvp in this.subCategoryTriggeringProbabilities)
        {
            QuestTriggeringProbabilityDefinition probabilityDef;
            // Sub-categories whose probability definition is missing keep their stored values
            // unchanged.
            if (this.QuestTriggeringProbabilityDefinitions.TryGetValue(kvp.Key, out probabilityDef))
            {
                for (int i = 0; i < empires.Length; i++)
                {
                    MajorEmpire empire = empires[i];
                    this.interpreterContext.Clear();
                    this.interpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
                    float refillPerTurn = probabilityDef.GetRefillPerTurn(this.interpreterContext);
                    float baseProbability = probabilityDef.GetBaseProbability(this.interpreterContext, empire);
                    float probability = Math.Min(kvp.Value[empire.Index] + refillPerTurn, baseProbability);
                    kvp.Value[empire.Index] = probability;
                }
            }
        }
    }

    private void TutorialManagementService_KeyCollectionUpdated(object sender, EventArgs e)
    {
        bool verboseModeActive = GameManager.Preferences.QuestVerboseMode;
        if (verboseModeActive)
        {
            Quest.Log("[Quests] Tutorial keys changed, triggering quests", new object[0]);
        }
        bool canTriggerQuests = this.CanTriggerQuestsNow;
        if (canTriggerQuests)
        {
            this.OnTutorialKeysChanged();
        }
        else
        {
            // Deferred; Update() runs OnTutorialKeysChanged when CanTriggerQuestsNow becomes true.
            this.tutorialKeysDirty = true;
        }
    }

    /// <summary>
    /// Records every state change. On a turn-begin state, it hooks the event service if needed and
    /// posts pending cleanups. On the first turn-begin of each turn number, it refills
    /// probabilities and counts down effects. On the host it also restarts the per-turn sets,
    /// activates due triggers and runs begin-turn triggering for living major empires.
    /// </summary>
    private void GameServer_StateChange(object sender, FiniteStateChangeEventArgs e)
    {
        int turns = this.endTurnService.Target.Turn;
        this.currentGameServerState = e.State.GetType();
        bool isTurnBeginState = this.currentGameServerState == typeof(GameServerState_Turn_Begin);
        if (isTurnBeginState)
        {
            // The event service is hooked lazily on the first turn-begin state, then kept until
            // Releasing.
            bool eventServiceMissing = this.EventService == null;
            if (eventServiceMissing)
            {
                this.EventService = Services.GetService<IEventService>();
                bool hasEventService = this.EventService != null;
                if (hasEventService)
                {
                    this.EventService.EventRaised += this.EventService_EventRaised;
                }
                else
                {
                    Diagnostics.LogError("Failed to retrieve the event service.");
                }
            }
            // Cleanup orders for executables dropped on load are posted on each turn begin, even
            // when the turn number has not changed.
            for (int i = 0; i < this.questsPendingCleanup.Count; i++)
            {
                OrderCleanupQuest order = new OrderCleanupQuest(this.questsPendingCleanup[i]);
                this.PostOrder(order);
            }
            this.questsPendingCleanup.Clear();
            // The state can be entered more than once for the same turn; the per-turn work below
            // runs once per turn number.
            bool isNewTurn = turns != this.currentTurn;
            if (isNewTurn)
            {
                // Turn 0 is the first turn of a new game, where newly active downloadable content
                // can enable its tutorial.
                if (turns == 0)
                {
                    IDownloadableContentService dlcService = Services.GetService<IDownloadableContentService>();
                    global::Game.AssertNotNull(dlcService);
                    dlcService.EnableTutorialIfNewDownloadableContentIsActive();
                }
                this.currentTurn = turns;
                // The refill comes before triggering, so an empire whose probability was spent
                // last turn may already roll again now. For example, 0 plus a refill of 0.1 gives
                // 0.1, capped at the base probability.
                this.UpdateTriggeringProbabilities();
                // Effects are counted down on every machine, but only the host posts removal
                // orders.
                this.UpdateQuestEffects();
                bool hostsGame = this.isHosting;
                if (hostsGame)
                {
                    // Per-turn random request ids and checked quests restart at each new turn.
                    this.randomRequestId = 0UL;
                    this.questsCheckedThisTurn.Clear();
                    // 0 means no link filter: every due pending trigger is activated.
                    this.ProcessPendingTriggers(0UL);
                    Empire[] livingEmpires = this.GetLivingEmpiresArray();
                    bool hasLivingEmpires = livingEmpires.Length != 0;
                    if (hasLivingEmpires)
                    {
                        // Eligibility is refreshed after the refill, so this turn's triggering
                        // sees the new probabilities.
                        this.RefreshSubcategoriesEligibility();
                        bool verboseModeActive = GameManager.Preferences.QuestVerboseMode;
                        if (verboseModeActive)
                        {
                            Quest.Log("[Trigger] BeginTurn Start", new object[0]);
                        }
                        bool questTriggered;
                        // Repeats while a quest triggered, since triggering one quest can make
                        // another eligible; it stops after the first pass with no trigger.
                        do
                        {
                            // Each pass walks the definitions again. Because questsCheckedThisTurn
                            // lets each definition and empire pair be tried once per turn, and
                            // given quests are skipped, the passes end once no untried pair is
                            // left to start.
                            questTriggered = this.questManagementService.Target.TryTriggerQuests(new Tags(new object[]
                            {
                                QuestDefinition.TagBeginTurn.ConvertToString()
                            }), livingEmpires, null, null, null, false, false);
                        }
                        while (questTriggered);
                        Empire localEmpire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire;
                        // Tutorials are only triggered for the local active player's empire.
                        do
                        {
                            questTriggered = this.questManagementService.Target.TryTriggerTutorials(new Tags(new object[]
                            {
                                QuestDefinition.TagBeginTurn.ConvertToString()
                            }), localEmpire);
                        }
                        while (questTriggered);
                        bool verboseModeActive2 = GameManager.Preferences.QuestVerboseMode;
                        if (verboseModeActive2)
                        {
                            Quest.Log("[Trigger] BeginTurn End", new object[0]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Activates the pending triggers whose turn has come. A non-zero linkedInstanceId limits this
    /// to triggers linked to that instance. For example, a trigger due at turn 12 stays queued at
    /// turn 11. At turn 12 it starts on a call with 0 or with its own linked instance.
    /// </summary>
    private void ProcessPendingTriggers(ulong linkedInstanceId = 0UL)
    {
        bool canTriggerQuests = this.CanTriggerQuestsNow;
        if (canTriggerQuests)
        {
            int index = 0;
            // The index is not advanced after RemoveAt, so the next trigger, now at the same
            // index, is not skipped.
            while (index < this.pendingQuestTriggers.Count)
            {
                QuestQuestTrigger pendingQuestTrigger = this.pendingQuestTriggers[index];
                // Triggers scheduled for a later turn stay pending.
                bool isTriggerTurnReached = pendingQuestTrigger.TurnToTrigger <= this.endTurnService.Target.Turn;
                if (isTriggerTurnReached)
                {
                    bool matchesLinkedInstance = linkedInstanceId == 0UL || linkedInstanceId == pendingQuestTrigger.LinkedInstanceId;
                    if (matchesLinkedInstance)
                    {
                        this.pendingQuestTriggers.RemoveAt(index);
                        // The trigger is removed before it is activated, so a trigger whose quest
                        // cannot start is dropped, not retried.
                        this.ActivateQuestTrigger(pendingQuestTrigger);
                        continue;
                    }
                }
                index++;
            }
        }
    }

    private void OnTutorialKeysChanged()
    {
        // At most one tutorial starts per call, because TryTriggerTutorials stops at the first
        // tutorial that begins.
        this.questManagementService.Target.TryTriggerTutorials(new Tags(new object[]
        {
            "TutorialKeysChanged"
        }), this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire);
        this.UpdateTutorialsVisibility();
    }

    private void UpdateTutorialsVisibility()
    {
        foreach (KeyValuePair<ulong, Quest> kvp in this.quests)
        {
            Quest quest = kvp.Value;
            // Only in-progress tutorial quests have their visibility updated.
            bool isNotInProgress = quest.State != QuestState.InProgress;
            if (!isNotInProgress)
            {
                bool isNotTutorial = !(quest.QuestDefinition is TutorialDefinition);
                if (!isNotTutorial)
                {
                    this.UpdateTutorialVisibility(quest);
                }
            }
        }
    }

    private void UpdateTutorialVisibility(Quest quest)
    {
        // Visibility follows the keys active right now, so a tutorial can be shown and then hidden
        // again as the keys change.
        StaticString[] interactedKeys = this.TutorialManagementService.ActiveKeys;
        TutorialDefinition tutorialDef = quest.QuestDefinition as TutorialDefinition;
        global::Game.AssertNotNull(tutorialDef);
        bool visible = tutorialDef.CheckVisibilityKeys(interactedKeys);
        // The journal is only updated when visibility actually changes.
        bool becomesVisible = visible && !quest.Visible;
        if (becomesVisible)
        {
            // The quest's EmpireIndex picks the empire whose journal changes.
            // SetQuestAutomaticVisible notifies the quest and raises the journal event.
            Empire shownQuestEmpire = base.Game.Empires[(int)quest.EmpireIndex];
            global::Game.AssertNotNull(shownQuestEmpire);
            DepartmentOfInternalAffairs shownQuestInternalAffairs = shownQuestEmpire.GetAgency<DepartmentOfInternalAffairs>();
            shownQuestInternalAffairs.QuestJournal.SetQuestAutomaticVisible(quest, true);
        }
        else
        {
            bool becomesHidden = !visible && quest.Visible;
            if (becomesHidden)
            {
                Empire hiddenQuestEmpire = base.Game.Empires[(int)quest.EmpireIndex];
                global::Game.AssertNotNull(hiddenQuestEmpire);
                DepartmentOfInternalAffairs hiddenQuestInternalAffairs = hiddenQuestEmpire.GetAgency<DepartmentOfInternalAffairs>();
                hiddenQuestInternalAffairs.QuestJournal.SetQuestAutomaticVisible(quest, false);
            }
        }
    }

    /// <summary>
    /// Runs each listed executable once with the event and posts its instructions and orders.
    /// Completed quests are handled in a second pass, after every listed quest has run.
    /// </summary>
    private void ExecuteQuests(List<QuestExecutable> questsToExecute, Cyrotor.Unity.Event.GameEvent e)
    {
        List<QuestExecutable> execsCompletedNow = new List<QuestExecutable>();
        for (int index = 0; index < questsToExecute.Count; index++)
        {
            QuestExecutable exec = questsToExecute[index];
            // Orders and instructions are posted whether or not the quest completed.
            bool questCompletedNow = exec.Execute(e);
            this.questManagementService.Target.PostInstructions(exec);
            this.PostOrders(exec);
            if (questCompletedNow)
            {
                execsCompletedNow.Add(exec);
            }
            else
            {
                // Triggers of unfinished quests are activated right away; those of completed
                // quests are activated after the completion order is posted.
                this.questManagementService.Target.ActivateTriggers(exec);
            }
        }
        for (int completedIndex = 0; completedIndex < execsCompletedNow.Count; completedIndex++)
        {
            QuestExecutable completedExec = execsCompletedNow[completedIndex];
            // The completion order is only posted when a player controller exists; triggers and
            // unregistration still happen.
            bool hasPlayerController = this.PlayerController != null;
            if (hasPlayerController)
            {
                // The States array, filled by Complete, gives each participant's outcome in
                // participant order.
                OrderCompleteQuest order = new OrderCompleteQuest(completedExec.QuestInstanceID, completedExec.Quests, completedExec.States, false);
                this.PostOrder(order);
                this.PostRewardOrders(completedExec);
            }
            this.questManagementService.Target.ActivateTriggers(completedExec);
            // Unregistering also drops any pending execution of the instance, so later events no
            // longer reach it.
            this.questManagementService.Target.Unregister(completedExec);
        }
    }

    /// <summary>
    /// Each empire that completed the quest gets a reward drawn from the quest's droplist.
    /// </summary>
    private void PostRewardOrders(QuestExecutable executable)
    {
        Droplist droplist;
        // No reward is given when the definition has no droplist name, the database is missing or
        // the name is unknown.
        if (string.IsNullOrEmpty(executable.QuestDefinition.DroplistName) || this.Droplists == null || !this.Droplists.TryGetValue(executable.QuestDefinition.DroplistName, out droplist))
        {
            return;
        }
        for (int index = 0; index < executable.Participants.Length; index++)
        {
            // For example, with States {Completed, Failed}, only the first participant is
            // rewarded.
            if (executable.States[index] != QuestState.Completed)
            {
                continue;
            }
            Empire empire = executable.Participants[index];
            // A reward that is not a DroppableResource produces no order.
            DroppableResource resource = Droplist.GetReward(empire, droplist) as DroppableResource;
            if (resource != null)
            {
                this.PostOrder(new OrderTransferResource(empire.Index, resource.ResourceName, (float)resource.Quantity));
            }
        }
    }

    private void PostOrders(QuestExecutable executable)
    {
        int ordersCount = executable.Orders.Count;
        for (int index = 0; index < ordersCount; index++)
        {
            Cyrotor.Unity.Game.Orders.Order order = executable.Orders[index];
            this.PostOrder(order);
        }
        // Cleared so the same orders are not posted again on the next execution.
        executable.ClearOrders();
    }

    private QuestVariable GetQuestVariableByName(StaticString varName)
    {
        // A linear search: the first variable with that name is returned, or null when there is
        // none.
        QuestVariable result = this.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == varName);
        return result;
    }

    private bool TryGetTarget<T>(StaticString targetName, out T target) where T : SimulationObjectWrapper
    {
        IEnumerable<SimulationObjectWrapper> targets = null;
        bool hasTargets = this.Targets != null && this.Targets.TryGetValue(targetName, out targets);
        bool result;
        if (hasTargets)
        {
            SimulationObjectWrapper first = targets.FirstOrDefault<SimulationObjectWrapper>();
            // Only the first target under the name is checked; if it is not a T, the lookup fails
            // even when later targets are.
            bool isFirstTargetOfType = first != null && first is T;
            if (isFirstTargetOfType)
            {
                target = (first as T);
                return true;
            }
        }
        target = default(T);
        result = false;
        return result;
    }

    private bool CheckTags(QuestDefinition questDefinition, Tags tags)
    {
        // No tags means no filter, so every definition matches.
        bool hasNoTagFilter = tags == null || tags.IsNullOrEmpty;
        bool result;
        if (hasNoTagFilter)
        {
            result = true;
        }
        else
        {
            bool definitionHasNoTags = questDefinition.Tags == null || questDefinition.Tags.IsNullOrEmpty;
            if (definitionHasNoTags)
            {
                // A definition without tags never matches a non-empty tag filter.
                result = false;
            }
            else
            {
                // Whether the definition's tags cover the whole filter is decided by
                // Tags.Contains.
                bool lacksTags = !questDefinition.Tags.Contains(tags);
                result = !lacksTags;
            }
        }
        return result;
    }
    /// <summary>
    /// Every order of the manager goes through here. Without a server player controller, which only
    /// the host has, the order is logged and dropped.
    /// </summary>
    private void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        if (this.PlayerController == null)
        {
            Diagnostics.LogError("Quest order {0} dropped: there is no server player controller.", order);
            return;
        }

        this.PlayerController.PostOrder(order);
    }

    private Empire[] GetLivingEmpiresArray()
    {
        // Only major empires not marked for elimination are included, so lesser, pirate and minor
        // empires are never passed to triggering from these calls.
        return this.Game.EnumerableMajorEmpires.Where(empire => !empire.MarkedForElimination).ToArray<Empire>();
    }

    private void BuildSubcategoriesEligibility()
    {
        // Rebuilt from scratch, so sub-categories that no longer have probabilities lose their
        // eligibility entries too.
        this.subCategoryEligibilities.Clear();
        foreach (KeyValuePair<StaticString, float[]> kvp in this.subCategoryTriggeringProbabilities)
        {
            this.subCategoryEligibilities[kvp.Key] = new bool[kvp.Value.Length];
        }

        this.RefreshSubcategoriesEligibility();
    }

    /// <summary>
    /// An empire is eligible for a sub-category while its triggering probability there is above 0.
    /// </summary>
    private void RefreshSubcategoriesEligibility()
    {
        foreach (KeyValuePair<StaticString, float[]> kvp in this.subCategoryTriggeringProbabilities)
        {
            bool[] eligibilities;
            // A missing or differently sized array is replaced, so after this loop each array
            // matches its probability array. For example, probabilities {0, 0.3, 0} give {false,
            // true, false}.
            if (!this.subCategoryEligibilities.TryGetValue(kvp.Key, out eligibilities) || eligibilities.Length != kvp.Value.Length)
            {
                eligibilities = new bool[kvp.Value.Length];
                this.subCategoryEligibilities[kvp.Key] = eligibilities;
            }

            for (int i = 0; i < kvp.Value.Length; i++)
            {
                eligibilities[i] = kvp.Value[i] > 0f;
            }
        }
    }

    /// <summary>
    /// Linked events are passed to every running quest; triggering events may start new quests for
    /// the living empires. Events queued while execution was locked are handled afterwards.
    /// </summary>
    private void HandleEvent(Cyrotor.Unity.Event.GameEvent e)
    {
        Type eventType = e.GetType();
        // Locking sends events raised while quests run to queuedEvents instead of back into this
        // method. The finally block unlocks even if a quest throws.
        this.executionLocked = true;
        try
        {
            if (this.QuestLinkedEvents != null && this.QuestLinkedEvents.Contains(eventType))
            {
                // Runs over a copy of the values, because ExecuteQuests unregisters completed
                // executables from the dictionary.
                this.ExecuteQuests(new List<QuestExecutable>(this.questExecutables.Values), e);
            }
        }
        finally
        {
            this.executionLocked = false;
        }

        // Triggering waits until the lock is released, since CanTriggerQuestsNow is false while
        // locked. The quests it begins run at the next Update, not on this event.
        if (this.QuestTriggeringEvents != null && this.QuestTriggeringEvents.Contains(eventType) && this.CanTriggerQuestsNow)
        {
            Empire[] livingEmpires = this.GetLivingEmpiresArray();
            if (livingEmpires.Length != 0)
            {
                this.questManagementService.Target.TryTriggerQuests(new Tags(new object[]
                {
                    eventType.Name
                }), livingEmpires, null, null, null, false, false);
            }
        }

        if (this.queuedEvents.Count > 0)
        {
            // The queue is copied and cleared first, because handling a queued event can queue
            // more. Each recursive call then replays what arrived during it.
            List<Cyrotor.Unity.Event.GameEvent> queued = new List<Cyrotor.Unity.Event.GameEvent>(this.queuedEvents);
            this.queuedEvents.Clear();
            for (int i = 0; i < queued.Count; i++)
            {
                this.HandleEvent(queued[i]);
            }
        }
    }

    /// <summary>
    /// Markers pointing at an entity that leaves the repository are dropped with it.
    /// </summary>
    private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        if (e.Action != GameEntityRepositoryChangeAction.Remove)
        {
            return;
        }

        List<QuestMarker> markers;
        if (this.questMarkersByTarget.TryGetValue((ulong)e.GUID, out markers))
        {
            // Only the repository registration is undone per marker; the whole list is then
            // dropped at once.
            for (int i = 0; i < markers.Count; i++)
            {
                this.gameEntityRepositoryService.Target.Unregister(markers[i]);
            }

            this.questMarkersByTarget.Remove((ulong)e.GUID);
        }
    }
    #endregion

    #region quest services
    /// <summary>
    /// The entity each active effect acts on, keyed by effect GUID. It is saved with the effects
    /// and emptied by RemoveEffect and DebugClearQuests.
    /// </summary>
    private readonly Dictionary<ulong, GameEntityGUID> questEffectContexts = new Dictionary<ulong, GameEntityGUID>();

    /// <summary>
    /// Raised by NotifyMetaplotFinished.
    /// </summary>
    public event EventHandler MetaplotFinished;

    /// <summary>
    /// Quest variables shared between quests, by the name of their scope.
    /// </summary>
    public Dictionary<StaticString, QuestVariableRepository> GlobalQuestVariables { get; private set; } = new Dictionary<StaticString, QuestVariableRepository>();

    /// <summary>
    /// Searched by name through GetQuestVariableByName.
    /// </summary>
    public List<QuestVariable> QuestVariables { get; private set; } = new List<QuestVariable>();

    public Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> Targets { get; private set; } = new Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>>();

    /// <summary>
    /// The random engine behind triggering rolls and random seeds, seeded from the galaxy so the
    /// host draws the same numbers for the same game.
    /// </summary>
    private Cyrotor.Utilities.Random Engine { get; set; }

    /// <summary>
    /// The manager offers itself as both services. UnbindServices removes them in reverse order.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        serviceContainer.AddService<IQuestManagementService>(this);
        serviceContainer.AddService<IQuestRepositoryService>(this);
    }

    /// <summary>
    /// The quests given, the running copies the host executes, the effects and their contexts, and
    /// the triggering probabilities of the sub-categories.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        serializer.SerializeElement<ulong, Quest>("Quests", this.quests);
        serializer.SerializeElement<ulong, QuestExecutable>("QuestExecutables", this.questExecutables);
        serializer.SerializeElement<ulong, QuestEffect>("QuestEffects", this.questEffects);
        serializer.SerializeElement<ulong, GameEntityGUID>("QuestEffectContexts", this.questEffectContexts);
        // Each float array is copied into a List<float> for the serializer.
        Dictionary<StaticString, List<float>> probabilities = this.subCategoryTriggeringProbabilities.ToDictionary(pair => pair.Key, pair => new List<float>(pair.Value));
        probabilities = serializer.SerializeElement<StaticString, List<float>>("SubCategoryTriggeringProbabilities", probabilities);
        // On read, the saved lists replace the current probabilities entirely. Eligibility is not
        // saved; LoadGame rebuilds it from these values.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            this.subCategoryTriggeringProbabilities.Clear();
            foreach (KeyValuePair<StaticString, List<float>> pair in probabilities)
            {
                this.subCategoryTriggeringProbabilities[pair.Key] = pair.Value.ToArray();
            }
        }
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        serviceContainer.RemoveService<IQuestRepositoryService>();
        serviceContainer.RemoveService<IQuestManagementService>();
        base.UnbindServices(serviceContainer);
    }

    public bool TryGetValue(GameEntityGUID guid, out Quest quest)
    {
        return this.quests.TryGetValue((ulong)guid, out quest);
    }

    public void Register(Quest quest)
    {
        // The entry is set even when the repository is unavailable, and a quest with the same GUID
        // replaces the previous one.
        this.quests[(ulong)quest.GUID] = quest;
        if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.Target != null)
        {
            this.gameEntityRepositoryService.Target.Register(quest);
        }
    }

    public void Unregister(Quest quest)
    {
        // The repository is told only when the quest was actually in the dictionary.
        if (this.quests.Remove((ulong)quest.GUID) && this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.Target != null)
        {
            this.gameEntityRepositoryService.Target.Unregister(quest);
        }
    }

    public QuestExecutable GetQuestExecutable(ulong questInstanceID)
    {
        QuestExecutable questExecutable;
        return this.questExecutables.TryGetValue(questInstanceID, out questExecutable) ? questExecutable : null;
    }

    public IEnumerable<Quest> AsEnumerable(int empireIndex)
    {
        // ToList returns a snapshot, so a caller can unregister quests while walking it.
        return this.quests.Values.Where(quest => quest.EmpireIndex == empireIndex).ToList();
    }

    IEnumerator<KeyValuePair<ulong, Quest>> IEnumerable<KeyValuePair<ulong, Quest>>.GetEnumerator()
    {
        return this.quests.GetEnumerator();
    }

    IEnumerator<Quest> IEnumerable<Quest>.GetEnumerator()
    {
        return this.quests.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.quests.Values.GetEnumerator();
    }

    public bool IsQuestTargetFree(QuestTargetEntity target)
    {
        // A target is taken while an in-progress quest has it as context or any marker points at
        // it. For example, a finished quest on the target no longer holds it, but that quest's
        // markers do until RemoveMarkersOfQuest runs.
        foreach (Quest quest in this.quests.Values)
        {
            if (quest.State == QuestState.InProgress && quest.ContextGUID == target.GUID)
            {
                return false;
            }
        }
        List<QuestMarker> markers;
        return !this.questMarkersByTarget.TryGetValue((ulong)target.GUID, out markers) || markers.Count == 0;
    }

    public List<Quest> GetQuestsByInstanceId(ulong questInstanceID)
    {
        return this.quests.Values.Where(quest => quest.QuestInstanceID == questInstanceID).ToList();
    }

    public Quest GetQuestByInstanceIdAndEmpire(ulong questInstanceID, int empireIndex)
    {
        return this.quests.Values.FirstOrDefault(quest => quest.QuestInstanceID == questInstanceID && quest.EmpireIndex == empireIndex);
    }

    /// <summary>
    /// Ends, as failed for everyone, the running instances of that quest the empire takes part in.
    /// Only the host runs quests, so elsewhere nothing happens.
    /// </summary>
    public void TryCancelQuest(Empire empire, StaticString questDefinitionName)
    {
        // ToList is taken first, because Unregister changes questExecutables inside the loop.
        List<QuestExecutable> cancelled = this.questExecutables.Values.Where(executable => executable.QuestDefinition.Name == questDefinitionName && executable.Participants.Contains(empire)).ToList();
        for (int index = 0; index < cancelled.Count; index++)
        {
            QuestExecutable executable = cancelled[index];
            // -1 is passed as the winner, so no participant gets Completed.
            executable.ForceCompletion(-1);
            // Instructions go out before the completion order, as in ExecuteQuests. A cancelled
            // quest gets no reward orders and no trigger activation.
            this.PostInstructions(executable);
            this.PostOrder(new OrderCompleteQuest(executable.QuestInstanceID, executable.Quests, executable.States, true));
            this.Unregister(executable);
        }
    }

    /// <summary>
    /// Starts, for the major empire, one of the minor faction quests it is not running (picked at
    /// random), unless it already runs a quest from that minor empire.
    /// </summary>
    public bool HandleMinorFactionQuestRequest(Empire majorEmpire, MinorEmpire minorEmpire, bool checkOnly)
    {
        if (!this.isHosting || this.QuestDefinitions == null || majorEmpire == null || minorEmpire == null)
        {
            return false;
        }
        // Any in-progress quest of the major empire whose context is this minor empire blocks a
        // new one.
        foreach (Quest quest in this.quests.Values)
        {
            if (quest.State == QuestState.InProgress && quest.EmpireIndex == majorEmpire.Index && quest.ContextGUID == minorEmpire.GUID)
            {
                return false;
            }
        }
        List<QuestDefinition> candidates = new List<QuestDefinition>();
        foreach (QuestDefinition questDefinition in this.QuestDefinitions)
        {
            if (!(questDefinition is TutorialDefinition) && questDefinition.Category == QuestDefinition.CategoryMinorFaction && !this.IsQuestRunning(questDefinition.Name, majorEmpire.Index))
            {
                candidates.Add(questDefinition);
            }
        }
        if (candidates.Count == 0)
        {
            return false;
        }
        // With checkOnly, the answer comes without drawing a number or starting anything.
        if (checkOnly)
        {
            return true;
        }
        // The pick is drawn from the shared engine, so it also advances the sequence used by
        // triggering rolls.
        QuestDefinition chosen = candidates[this.GetEngine().Next(candidates.Count)];
        // The minor empire's GUID is passed to BeginQuest, which puts it into the begin order as
        // the context GUID.
        return this.BeginQuest(chosen, new Empire[] { majorEmpire }, minorEmpire.GUID);
    }

    // Runs the triggers that waited for that quest instance to finish.
    public void NotifyQuestFinished(ulong questInstanceID)
    {
        this.ProcessPendingTriggers(questInstanceID);
    }

    public void NotifyMetaplotFinished()
    {
        if (this.MetaplotFinished != null)
        {
            this.MetaplotFinished(this, EventArgs.Empty);
        }
    }

    public QuestEffect GetEffect(GameEntityGUID effectGUID)
    {
        QuestEffect effect;
        return this.questEffects.TryGetValue((ulong)effectGUID, out effect) ? effect : null;
    }

    /// <summary>
    /// Starts the named effect for the quest instance; an effect that adds descriptors puts them
    /// on the context entity until it is removed.
    /// </summary>
    public void AddEffect(GameEntityGUID effectGUID, ulong questInstanceID, StaticString effectName, GameEntityGUID contextGUID)
    {
        IDatabase<QuestEffectDefinition> database = Databases.GetDatabase<QuestEffectDefinition>(false);
        QuestEffectDefinition effectDefinition;
        if (database == null || !database.TryGetValue(effectName, out effectDefinition))
        {
            Diagnostics.LogError("The quest effect named {0} is not in the database.", effectName);
            return;
        }
        // The context is recorded before descriptors are applied, because ApplyEffectDescriptors
        // looks the context up by effect GUID.
        QuestEffect effect = new QuestEffect(effectGUID, questInstanceID, effectDefinition);
        this.questEffects[(ulong)effectGUID] = effect;
        this.questEffectContexts[(ulong)effectGUID] = contextGUID;
        if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.Target != null)
        {
            this.gameEntityRepositoryService.Target.Register(effect);
        }
        this.ApplyEffectDescriptors(effect, true);
    }

    public void RemoveEffect(GameEntityGUID effectGUID)
    {
        QuestEffect effect;
        if (!this.questEffects.TryGetValue((ulong)effectGUID, out effect))
        {
            return;
        }
        // Descriptors are removed while the context entry still exists. Removing the entry first
        // would make ApplyEffectDescriptors return early and leave them on the entity.
        this.ApplyEffectDescriptors(effect, false);
        this.questEffects.Remove((ulong)effectGUID);
        this.questEffectContexts.Remove((ulong)effectGUID);
        if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.Target != null)
        {
            this.gameEntityRepositoryService.Target.Unregister(effect);
        }
        IEventService eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            // EventQuestEffectFinished is a linked event, so on the host running quests can react
            // to the end of the effect.
            eventService.Notify(new EventQuestEffectFinished(effect));
        }
    }

    public void RemoveEffectsOfQuest(ulong questInstanceID)
    {
        // Collected into a list first, because RemoveEffect removes entries from questEffects.
        List<QuestEffect> effects = this.questEffects.Values.Where(effect => effect.QuestInstanceID == questInstanceID).ToList();
        for (int index = 0; index < effects.Count; index++)
        {
            this.RemoveEffect(effects[index].GUID);
        }
    }

    public void RemoveMarkersOfQuest(ulong questInstanceID)
    {
        // Flattened into a list first, because Unregister changes the lists and can remove them
        // from questMarkersByTarget.
        List<QuestMarker> markers = this.questMarkersByTarget.Values.SelectMany(list => list).Where(marker => marker.QuestInstanceID == questInstanceID).ToList();
        for (int index = 0; index < markers.Count; index++)
        {
            this.Unregister(markers[index]);
        }
    }

    public void Register(QuestMarker questMarker)
    {
        List<QuestMarker> markers;
        // Markers are grouped by BoundTargetGUID, so that value must stay the same while the
        // marker is registered, or Unregister will search the wrong list.
        if (!this.questMarkersByTarget.TryGetValue((ulong)questMarker.BoundTargetGUID, out markers))
        {
            markers = new List<QuestMarker>();
            this.questMarkersByTarget[(ulong)questMarker.BoundTargetGUID] = markers;
        }
        // Registering the same marker twice changes nothing.
        if (!markers.Contains(questMarker))
        {
            markers.Add(questMarker);
            if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.Target != null)
            {
                this.gameEntityRepositoryService.Target.Register(questMarker);
            }
        }
    }

    public void Unregister(QuestMarker questMarker)
    {
        List<QuestMarker> markers;
        if (!this.questMarkersByTarget.TryGetValue((ulong)questMarker.BoundTargetGUID, out markers) || !markers.Remove(questMarker))
        {
            return;
        }
        // Empty lists are dropped, so the dictionary only keeps targets that still have markers.
        if (markers.Count == 0)
        {
            this.questMarkersByTarget.Remove((ulong)questMarker.BoundTargetGUID);
        }
        if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.Target != null)
        {
            this.gameEntityRepositoryService.Target.Unregister(questMarker);
        }
    }

    public List<QuestMarker> GetMarkers(GameEntityGUID targetGUID)
    {
        List<QuestMarker> markers;
        // Returns a copy, so changing it does not touch the manager's lists.
        return this.questMarkersByTarget.TryGetValue((ulong)targetGUID, out markers) ? new List<QuestMarker>(markers) : new List<QuestMarker>();
    }

    public void LockExecution()
    {
        // Pairs with UnlockExecution. While locked, the host queues raised events and Update runs
        // no pending quest.
        this.executionLocked = true;
    }

    // Unlocks, then handles the events queued while locked.
    public IEnumerator UnlockExecution()
    {
        // As an iterator, this body runs only when the caller enumerates the result. A call whose
        // result is never iterated leaves execution locked.
        this.executionLocked = false;
        if (this.queuedEvents.Count > 0)
        {
            List<Cyrotor.Unity.Event.GameEvent> queued = new List<Cyrotor.Unity.Event.GameEvent>(this.queuedEvents);
            this.queuedEvents.Clear();
            for (int index = 0; index < queued.Count; index++)
            {
                this.HandleEvent(queued[index]);
            }
        }
        yield break;
    }

    /// <summary>
    /// Starts the first quest whose tags match, once per empire when it is a solo quest, for all
    /// taking empires at once otherwise. An empire takes it when it does not run it already, no
    /// quest of a mutually exclusive sub-category runs for it, and (unless ignored) the roll
    /// against its sub-category probability passes; starting spends that probability until it
    /// refills.
    /// </summary>
    public bool TryTriggerQuests(Tags tags, Empire[] empires, StaticString questDefinitionName, IGameEntity context, Cyrotor.Unity.Event.GameEvent triggeringEvent, bool ignoreProbability, bool checkOnly)
    {
        if (!this.isHosting || this.QuestDefinitions == null || empires == null || empires.Length == 0)
        {
            return false;
        }
        // Only the begin-turn tag turns on the once-per-turn check below.
        bool beginTurn = tags != null && tags.Contains(QuestDefinition.TagBeginTurn);
        // GameEntityGUID.Zero stands for no context entity.
        GameEntityGUID contextGUID = (context != null) ? context.GUID : GameEntityGUID.Zero;
        foreach (QuestDefinition questDefinition in this.QuestDefinitions)
        {
            // Definitions are walked in database order, and the first one that starts ends the
            // call, so later matching definitions wait for another call.
            if (questDefinition is TutorialDefinition || (!StaticString.IsNullOrEmpty(questDefinitionName) && questDefinition.Name != questDefinitionName) || !this.CheckTags(questDefinition, tags))
            {
                continue;
            }
            List<Empire> takers = new List<Empire>();
            for (int index = 0; index < empires.Length; index++)
            {
                Empire empire = empires[index];
                if (empire == null || empire.HasBeenEliminated || this.WasQuestGiven(questDefinition.Name, empire.Index) || this.IsExcludedBySubCategory(questDefinition, empire.Index))
                {
                    continue;
                }
                // A quest is tried once per empire and turn at the beginning of the turn.
                if (beginTurn && !checkOnly && !this.questsCheckedThisTurn.Add(((ulong)(uint)questDefinition.Name.GetHashCode() << 32) | (uint)empire.Index))
                {
                    // The key holds the empire index in its low 32 bits and the name's hash in its
                    // high 32 bits. For example, a hash of 5 and empire 3 give 0x0000000500000003.
                    // HashSet.Add returns false for a pair already tried this turn. The mark is
                    // set before the roll, so an empire that loses the roll is not rolled again
                    // for that definition this turn.
                    continue;
                }
                if (!ignoreProbability && !this.RollTriggeringProbability(questDefinition, empire.Index))
                {
                    continue;
                }
                takers.Add(empire);
            }
            if (takers.Count == 0)
            {
                continue;
            }
            if (checkOnly)
            {
                return true;
            }
            bool started = false;
            // A solo quest, or one with no triggering context, gets a separate instance per taker;
            // otherwise all takers share one instance. For example, three takers give three
            // instances of a solo quest, or one instance with three participants.
            if (questDefinition.QuestTriggeringContext == null || questDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Solo)
            {
                for (int index = 0; index < takers.Count; index++)
                {
                    started |= this.BeginQuest(questDefinition, new Empire[] { takers[index] }, contextGUID);
                }
            }
            else
            {
                started = this.BeginQuest(questDefinition, takers.ToArray(), contextGUID);
            }
            if (started)
            {
                // Once any instance has started, the probability of every taker is spent.
                this.SpendTriggeringProbability(questDefinition, takers);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts the first tutorial whose tags and start keys match that the empire was never given
    /// and its tutorial level allows.
    /// </summary>
    public bool TryTriggerTutorials(Tags tags, Empire empire)
    {
        if (!this.isHosting || empire == null || this.TutorialDefinitions == null || this.TutorialManagementService == null)
        {
            return false;
        }
        StaticString[] activeKeys = this.TutorialManagementService.ActiveKeys;
        // For example, an empire at tutorial level 1 skips tutorials whose minimum level is 2.
        int tutorialLevel = (int)empire.GetPropertyValue(SimulationProperties.Empire.TutorialLevel);
        foreach (TutorialDefinition tutorialDefinition in this.TutorialDefinitions)
        {
            if (tutorialLevel < (int)tutorialDefinition.MinimumTutorialLevel || !this.CheckTags(tutorialDefinition, tags) || this.WasQuestGiven(tutorialDefinition.Name, empire.Index) || !tutorialDefinition.CheckStartKeys(activeKeys))
            {
                continue;
            }
            if (this.BeginQuest(tutorialDefinition, new Empire[] { empire }, GameEntityGUID.Zero))
            {
                return true;
            }
        }
        return false;
    }

    public void PostInstructions(QuestExecutable questExecutable)
    {
        if (questExecutable.Instructions.Count == 0)
        {
            return;
        }
        // One quest per entry of questExecutable.Quests, in the same order.
        Quest[] questsToUpdate = new Quest[questExecutable.Quests.Length];
        for (int index = 0; index < questsToUpdate.Length; index++)
        {
            Quest quest;
            // The begin order of a quest that has just started may not have been run yet.
            if (!this.quests.TryGetValue((ulong)questExecutable.Quests[index], out quest))
            {
                // The Quest is built from the GUID, definition and instance ID with a zero
                // context, so the update order can carry it.
                quest = new Quest(questExecutable.Quests[index], questExecutable.QuestDefinition, questExecutable.QuestDefinition.Name, questExecutable.QuestInstanceID, GameEntityGUID.Zero);
            }
            questsToUpdate[index] = quest;
        }
        this.PostOrder(new OrderUpdateQuests(questsToUpdate, questExecutable.Instructions));
        // Cleared so the same instructions are not sent twice.
        questExecutable.ClearInstructions();
    }

    public void ActivateTriggers(QuestExecutable questExecutable)
    {
        // Triggers move from the executable to the pending list. Those linked to this instance
        // that are already due start at once; the rest wait for a turn begin or another matching
        // call.
        this.pendingQuestTriggers.AddRange(questExecutable.Triggers);
        questExecutable.ClearTriggers();
        this.ProcessPendingTriggers(questExecutable.QuestInstanceID);
    }

    public void Unregister(QuestExecutable questExecutable)
    {
        // Only execution stops here: the instance's Quest entries, effects and markers stay.
        this.questExecutables.Remove(questExecutable.QuestInstanceID);
        this.questsPendingExecution.Remove(questExecutable.QuestInstanceID);
    }

    public void DumpAsText(StringBuilder content, string indent = "")
    {
        content.AppendFormat("{0}Quests: {1}, running: {2}, effects: {3}\n", indent, this.quests.Count, this.questExecutables.Count, this.questEffects.Count);
        foreach (Quest quest in this.quests.Values)
        {
            content.AppendFormat("{0}  {1} empire #{2} {3}\n", indent, quest, quest.EmpireIndex, quest.State);
        }
    }

    public byte[] DumpAsBytes()
    {
        StringBuilder content = new StringBuilder();
        this.DumpAsText(content, string.Empty);
        return Encoding.UTF8.GetBytes(content.ToString());
    }

    private void ActivateQuestTrigger(QuestQuestTrigger questTrigger)
    {
        QuestDefinition questDefinition;
        if (this.QuestDefinitions == null || !this.QuestDefinitions.TryGetValue(questTrigger.QuestDefinitionName, out questDefinition))
        {
            Diagnostics.LogError("Cannot trigger the quest {0}: it is not in the database.", questTrigger.QuestDefinitionName);
            return;
        }
        List<Empire> empires = new List<Empire>();
        // Indexes out of range, missing or eliminated empires, and empires already running the
        // quest are skipped. For example, indexes {0, 9} in an 8-empire game keep only empire 0,
        // if it is not running the quest.
        for (int index = 0; questTrigger.EmpireIndexes != null && index < questTrigger.EmpireIndexes.Length; index++)
        {
            int empireIndex = questTrigger.EmpireIndexes[index];
            if (empireIndex >= 0 && empireIndex < this.Game.Empires.Length)
            {
                Empire empire = this.Game.Empires[empireIndex] as Empire;
                if (empire != null && !empire.HasBeenEliminated && !this.IsQuestRunning(questDefinition.Name, empireIndex))
                {
                    empires.Add(empire);
                }
            }
        }
        if (empires.Count > 0)
        {
            // Unlike TryTriggerQuests, there is no tag check, probability roll or once-per-turn
            // check, and all remaining empires share one instance.
            this.BeginQuest(questDefinition, empires.ToArray(), GameEntityGUID.Zero);
        }
    }

    /// <summary>
    /// Makes the running copy of the quest, tells the clients to begin it, and runs it at the next
    /// update.
    /// </summary>
    private bool BeginQuest(QuestDefinition questDefinition, Empire[] empires, GameEntityGUID contextGUID)
    {
        IGameEntityRepositoryService entityRepository = this.gameEntityRepositoryService.Target;
        // One GUID names the instance, and one more per empire names that empire's Quest.
        ulong questInstanceID = (ulong)entityRepository.GenerateGUID();
        GameEntityGUID[] questGUIDs = entityRepository.GenerateGUID(empires.Length);
        // Steps are sized by the total number of empires in the game, not by the participant
        // count.
        QuestExecutable questExecutable = new QuestExecutable(questInstanceID, questDefinition, empires, questGUIDs, this.Game.Empires.Length);
        // Load binds and resets the trees and queues the first step's InProgress instruction. On
        // failure nothing is registered or posted.
        if (!questExecutable.Load())
        {
            Diagnostics.LogError("The quest {0} could not be initialized.", questDefinition.Name);
            return false;
        }
        this.questExecutables[questInstanceID] = questExecutable;
        OrderBeginQuest order = new OrderBeginQuest(-1);
        order.EmpireIndexes = empires.Select(empire => (int)empire.Index).ToArray();
        order.QuestGUIDs = questGUIDs;
        order.QuestDefinition = questDefinition.Name;
        order.GuiElementName = questDefinition.Name;
        order.QuestInstanceID = questInstanceID;
        order.ContextGUID = contextGUID;
        order.Turn = this.endTurnService.Target.Turn;
        // The first step's InProgress instruction travels with the begin order and is then
        // cleared, so PostInstructions does not send it again.
        order.QuestInstructions = questExecutable.Instructions.ToArray();
        questExecutable.ClearInstructions();
        this.PostOrder(order);
        // The first run is left to the next Update, which runs it with a null event.
        this.questsPendingExecution.Add(questInstanceID);
        if (GameManager.Preferences.QuestVerboseMode)
        {
            Quest.Log("[Trigger] Quest {0} (#{1}) begun for {2} empire(s)", questDefinition.Name, questInstanceID, empires.Length);
        }
        return true;
    }

    private bool IsQuestRunning(StaticString questDefinitionName, int empireIndex)
    {
        // Only running executables count, and completed ones have already been unregistered.
        foreach (QuestExecutable questExecutable in this.questExecutables.Values)
        {
            if (questExecutable.QuestDefinition.Name == questDefinitionName && questExecutable.Participants.Any(empire => empire.Index == empireIndex))
            {
                return true;
            }
        }
        return false;
    }

    private bool WasQuestGiven(StaticString questDefinitionName, int empireIndex)
    {
        // Any registered Quest of that definition for the empire also counts, finished or not, so
        // a quest is not given to the same empire again while such a Quest is registered.
        return this.IsQuestRunning(questDefinitionName, empireIndex) || this.quests.Values.Any(quest => quest.EmpireIndex == empireIndex && quest.QuestDefinition != null && quest.QuestDefinition.Name == questDefinitionName);
    }

    // True when the empire runs a quest of another sub-category listed with this one.
    private bool IsExcludedBySubCategory(QuestDefinition questDefinition, int empireIndex)
    {
        if (this.QuestTriggeringMutualExclusionDefinitions == null || StaticString.IsNullOrEmpty(questDefinition.SubCategory))
        {
            return false;
        }
        foreach (QuestTriggeringMutualExclusionDefinition exclusion in this.QuestTriggeringMutualExclusionDefinitions)
        {
            // Sub-categories are compared by their string form. For example, with an exclusion
            // listing A and B, a quest of sub-category A is blocked for an empire running a B
            // quest, but not for one running another A quest.
            if (exclusion.SubCategories == null || !exclusion.SubCategories.Contains(questDefinition.SubCategory.ToString()))
            {
                continue;
            }
            foreach (QuestExecutable questExecutable in this.questExecutables.Values)
            {
                StaticString subCategory = questExecutable.QuestDefinition.SubCategory;
                if (!StaticString.IsNullOrEmpty(subCategory) && subCategory != questDefinition.SubCategory && exclusion.SubCategories.Contains(subCategory.ToString()) && questExecutable.Participants.Any(empire => empire.Index == empireIndex))
                {
                    return true;
                }
            }
        }
        return false;
    }

    // Definitions without a sub-category probability always pass.
    private bool RollTriggeringProbability(QuestDefinition questDefinition, int empireIndex)
    {
        float[] probabilities;
        if (StaticString.IsNullOrEmpty(questDefinition.SubCategory) || !this.subCategoryTriggeringProbabilities.TryGetValue(questDefinition.SubCategory, out probabilities))
        {
            return true;
        }
        bool[] eligibilities;
        // An ineligible empire fails without a draw, so only eligible empires advance the engine
        // here.
        if (this.subCategoryEligibilities.TryGetValue(questDefinition.SubCategory, out eligibilities) && empireIndex < eligibilities.Length && !eligibilities[empireIndex])
        {
            return false;
        }
        // For example, a stored probability of 0.3 passes when the draw is below 0.3. An empire
        // index beyond the array always fails.
        return empireIndex < probabilities.Length && this.GetEngine().NextDouble() < probabilities[empireIndex];
    }

    private void SpendTriggeringProbability(QuestDefinition questDefinition, List<Empire> empires)
    {
        float[] probabilities;
        if (StaticString.IsNullOrEmpty(questDefinition.SubCategory) || !this.subCategoryTriggeringProbabilities.TryGetValue(questDefinition.SubCategory, out probabilities))
        {
            return;
        }
        for (int index = 0; index < empires.Count; index++)
        {
            if (empires[index].Index < probabilities.Length)
            {
                // The probability is set to 0 rather than lowered, so the empire stays ineligible
                // until a turn begin refills it. For example, with a refill of 0.1 and a base of
                // 0.3, it is back to 0.3 after three turn begins.
                probabilities[empires[index].Index] = 0f;
            }
        }
        this.RefreshSubcategoriesEligibility();
    }

    /// <summary>
    /// Counts down the effects that last some turns; on the host, those that ran out are removed
    /// through an order.
    /// </summary>
    private void UpdateQuestEffects()
    {
        foreach (QuestEffect effect in this.questEffects.Values.ToList())
        {
            // Effects with no definition, or with a Duration of 0 or less, last until removed and
            // are not counted down.
            if (effect.EffectDefinition == null || effect.EffectDefinition.Duration <= 0)
            {
                continue;
            }
            effect.RemainingTurns--;
            if (effect.RemainingTurns <= 0 && this.isHosting)
            {
                OrderRemoveQuestEffect order = new OrderRemoveQuestEffect(-1);
                order.GUID = effect.GUID;
                this.PostOrder(order);
            }
        }
    }

    private void ApplyEffectDescriptors(QuestEffect effect, bool add)
    {
        QuestEffectAddDescriptorsDefinition addDescriptorsDefinition = effect.EffectDefinition as QuestEffectAddDescriptorsDefinition;
        GameEntityGUID contextGUID;
        IGameEntity context;
        // Nothing happens unless the effect adds descriptors, its context is recorded, and that
        // entity is in the repository as a SimulationObjectWrapper.
        if (addDescriptorsDefinition == null || addDescriptorsDefinition.Descriptors == null || !this.questEffectContexts.TryGetValue((ulong)effect.GUID, out contextGUID) || this.gameEntityRepositoryService == null || this.gameEntityRepositoryService.Target == null || !this.gameEntityRepositoryService.Target.TryGetValue(contextGUID, out context))
        {
            return;
        }
        SimulationObjectWrapper wrapper = context as SimulationObjectWrapper;
        if (wrapper == null)
        {
            return;
        }
        for (int index = 0; index < addDescriptorsDefinition.Descriptors.Length; index++)
        {
            if (add)
            {
                wrapper.AddDescriptor(addDescriptorsDefinition.Descriptors[index], false);
            }
            else
            {
                wrapper.RemoveDescriptor(addDescriptorsDefinition.Descriptors[index]);
            }
        }
        // The wrapper is refreshed once after all descriptors change, not once per descriptor.
        wrapper.Refresh(false);
    }

    private Cyrotor.Utilities.Random GetEngine()
    {
        if (this.Engine == null)
        {
            // Created on first use. When the game or galaxy is not yet available, the seed is 0.
            this.Engine = new Cyrotor.Utilities.Random((this.Game != null && this.Game.Galaxy != null) ? this.Game.Galaxy.Seed : 0);
        }
        return this.Engine;
    }

    // A new seed for each random request of the turn.
    private int GetNextRandomSeed()
    {
        this.randomRequestId++;
        // Each seed is drawn from the shared engine, so every call advances its sequence.
        // randomRequestId only counts the calls.
        return this.GetEngine().Next(int.MaxValue);
    }

    // Drops every quest, running copy and marker (from the entity repository too).
    private void DebugClearQuests()
    {
        foreach (Quest quest in this.quests.Values.ToList())
        {
            // The quests and markers are copied first, because Unregister removes entries from the
            // collections being walked.
            this.Unregister(quest);
        }
        foreach (QuestMarker marker in this.questMarkersByTarget.Values.SelectMany(list => list).ToList())
        {
            this.Unregister(marker);
        }
        // Running copies are dropped without posting orders. questEffects itself is emptied by
        // Releasing, not here.
        this.questExecutables.Clear();
        this.pendingQuestTriggers.Clear();
        this.questEffectContexts.Clear();
    }
    #endregion
}
