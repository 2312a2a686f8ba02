/*
 * Models one hacking or trace operation that travels from a start entity to a target along node
 * positions, which are expanded into alternating move and node steps. LoadGame resolves entities,
 * rebuilds the current step and subscribes to events; Release undoes all of that. Each
 * ClientEndTurn spends the empire's net progress on steps. Once every step is finished, an outcome
 * is chosen and the operation joins its target node's waiting queue, where ClientBeginTurn and the
 * finalization of operations ahead decide when the outcome timer starts. Trace operations follow
 * another operation and are cancelled when it ends or when its route drops their start node.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
/// <summary>
/// Version 1 adds the RevealedSystemGUIDs element, and SerializeElements reads it only when the
/// stored version is at least 1.
/// </summary>
[SerializationVersion(1)]
public class HackingOperation : ISerializable, IGameEntity, IHackingProgramTarget, ILocalizedNameProvider
{
    /// <summary>
    /// Persisted identifier of the start entity, resolved into Start by LoadGame; its removal from
    /// the entity repository cancels the operation.
    /// </summary>
    private GameEntityGUID startGUID;

    /// <summary>
    /// Persisted identifier of the target, resolved into Target by LoadGame and rewritten by
    /// SwapTarget; its removal from the repository cancels the operation.
    /// </summary>
    private GameEntityGUID targetGUID;

    /// <summary>
    /// Valid only for trace operations: it names the traced operation, is stored under the
    /// attribute key LinkedOperationGUID and makes IsTraceOperation true.
    /// </summary>
    private GameEntityGUID tracedOperationGUID;

    /// <summary>
    /// Scratch list used while rerouting toward a mothership. It holds the committed positions (the
    /// start plus nodes reached or being travelled to), and the pathfinding predicate rejects every
    /// position in it.
    /// </summary>
    private List<NodePosition> nodePositionsCache = new List<NodePosition>();

    /// <summary>
    /// Index of the step in progress, equal to Steps.Length once every step is finished. It is not
    /// serialized: LoadGame rebuilds it from the steps' IsFinished flags, and ReroutePath and
    /// ApplyReroute may reset it.
    /// </summary>
    private int currentStepIndex;

    /// <summary>
    /// Trace operations following this one; each trace adds itself from its own LoadGame and
    /// removes itself in Release. Any of them that has finished all its steps blocks cancellation
    /// and delays this operation's outcome.
    /// </summary>
    private List<HackingOperation> tracingOperations = new List<HackingOperation>();

    /// <summary>
    /// Nodes whose HackingOperationsPassingThrough list contains this operation, kept so Release
    /// can remove it from each of them.
    /// </summary>
    private List<GameNode> reachedNodes = new List<GameNode>();

    private List<BackdoorProtectionDefenseHackingProgram> encounteredBackdoorProtections = new List<BackdoorProtectionDefenseHackingProgram>();

    /// <summary>
    /// GUIDs of ghost systems this operation raised to Known visibility for its empire; serialized
    /// from version 1 on and queried through HasRevealedSystem.
    /// </summary>
    private List<GameEntityGUID> revealedSystemGUIDs = new List<GameEntityGUID>();

    /// <summary>
    /// Reusable buffers for GetPoliticsParameters and GetStealTechnologyParameters. Callers receive
    /// arrays made by ToArray, so the buffers can be cleared on the next call.
    /// </summary>
    private List<StaticString> parametersStaticStringCache = new List<StaticString>();

    private List<string> parametersStringCache = new List<string>();

    private IGameEntityRepositoryService entityRepositoryService;

    private IHackingService hackingService;

    private IPositioningService positioningService;

    private ColonizedStarSystem startSystem;

    private DepartmentOfScience departmentOfScience;

    private Mothership targetMothership;

    /// <summary>
    /// Operation directly ahead of this one in the target node's waiting queue. While it is set,
    /// this operation waits for its OnFinalized before starting the outcome timer.
    /// </summary>
    private HackingOperation hackingOperationDelayingOutcome;

    private HackingOperation tracedOperation;

    /// <summary>
    /// Created on first access to TracingOperations and reused afterwards; it wraps
    /// tracingOperations, so later additions and removals show through it.
    /// </summary>
    private ReadOnlyCollection<HackingOperation> readOnlyTracingOperations;

    /// <summary>
    /// Set by the finalization handlers of blocking operations and consumed by the next
    /// ClientUpdate, which then starts the outcome timer if nothing else delays it.
    /// </summary>
    private bool blockingOperationsChanged;

    /// <summary>
    /// Working list of CombinePaths, shared by all instances; the result is copied out with ToArray
    /// before return, so the next call may overwrite the list.
    /// </summary>
    private static List<NodePosition> pathCache = new List<NodePosition>();

    public GameEntityGUID GUID
    {
        get;
        private set;
    }

    public int EmpireIndex
    {
        get;
        private set;
    }

    public IHackingOperationStart Start
    {
        get;
        private set;
    }

    public IHackingOperationTarget Target
    {
        get;
        private set;
    }

    public GameNode StartNode
    {
        get;
        private set;
    }

    public GameNode TargetNode
    {
        get;
        private set;
    }

    public ColonizedStarSystem TargetSystem
    {
        get;
        private set;
    }

    public Mothership TargetMothership
    {
        get
        {
            return this.targetMothership;
        }

        private set
        {
            this.targetMothership = value;
        }
    }

    /// <summary>
    /// True while the target is a mothership whose exploited system is not usable as TargetSystem.
    /// In that state ClientBeginTurn does nothing, ClientEndTurn only tries to reroute and
    /// GetRemainingTurns reports 2147483647.
    /// </summary>
    public bool IsTargetingInvalidMothership
    {
        get
        {
            return this.TargetMothership != null && this.TargetSystem == null;
        }
    }

    /// <summary>
    /// Alternating steps built by BuildPath or ReroutePath: even indexes are move steps and odd
    /// indexes are node steps, so n node positions give 2 × (n − 1) steps.
    /// </summary>
    public HackingOperationStep[] Steps
    {
        get;
        private set;
    }

    public int CurrentStepIndex
    {
        get
        {
            return this.currentStepIndex;
        }
    }

    /// <summary>
    /// Returns null when there are no steps, and clamps to the last step once currentStepIndex
    /// reaches Steps.Length, so a completed operation still reports its final node step.
    /// </summary>
    public HackingOperationStep CurrentStep
    {
        get
        {
            if (this.Steps == null || this.Steps.Length == 0)
            {
                return null;
            }

            if (this.currentStepIndex < this.Steps.Length)
            {
                return this.Steps[this.currentStepIndex];
            }

            return this.Steps[this.Steps.Length - 1];
        }
    }

    public NodePosition[] NodePositions
    {
        get;
        private set;
    }

    public StaticString SelectedOutcomeDefinitionName
    {
        get;
        set;
    }

    public StaticString SelectedOutcomeParameter
    {
        get;
        set;
    }

    public bool IsFinalized
    {
        get;
        private set;
    }

    public bool IsOtherActionDelayingOutcome
    {
        get
        {
            if (this.hackingOperationDelayingOutcome != null)
            {
                return true;
            }

            return false;
        }
    }

    public HackingOperation HackingOperationDelayingOutcome
    {
        get
        {
            return this.hackingOperationDelayingOutcome;
        }
    }

    public ReadOnlyCollection<HackingOperation> TracingOperations
    {
        get
        {
            if (this.readOnlyTracingOperations == null)
            {
                this.readOnlyTracingOperations = this.tracingOperations.AsReadOnly();
            }

            return this.readOnlyTracingOperations;
        }
    }

    /// <summary>
    /// True when any tracing operation has finished all its steps, meaning a trace is waiting on
    /// its own outcome against this operation; ClientUpdate then holds back this operation's timer.
    /// </summary>
    public bool IsTraceDelayingOutcome
    {
        get
        {
            int i = 0;
            int count = this.tracingOperations.Count;
            while (i < count)
            {
                HackingOperation hackingOperation = this.tracingOperations[i];
                if (hackingOperation.currentStepIndex >= hackingOperation.Steps.Length)
                {
                    return true;
                }

                i++;
            }

            return false;
        }
    }

    /// <summary>
    /// Absolute Game.Time at which the outcome timer ends, where 0 means no timer is running.
    /// StartTimerIFN sets it and ClientUpdate resets it to 0 when it fires.
    /// </summary>
    public double OutcomeTimeLimit
    {
        get;
        set;
    }

    public double OutcomeTimerStart
    {
        get;
        set;
    }

    /// <summary>
    /// Trace operations are exactly those created through the constructor that takes a traced GUID,
    /// or loaded with a valid one.
    /// </summary>
    public bool IsTraceOperation
    {
        get
        {
            return this.tracedOperationGUID.IsValid;
        }
    }

    public GameEntityGUID TracedOperationGUID
    {
        get
        {
            return this.tracedOperationGUID;
        }
    }

    /// <summary>
    /// Set when the operation completed but no outcome was valid; the next ClientBeginTurn then
    /// cancels the operation through the hacking service.
    /// </summary>
    public bool HadNoOutcomesAtCompletion
    {
        get;
        private set;
    }

    public string LocalizedName
    {
        get
        {
            return string.Format("{0} - {1}", this.Start, this.Target);
        }
    }

    /// <summary>
    /// Empire property that ClientEndTurn and GetRemainingTurns read as progress per turn; traces
    /// and ordinary operations read different properties.
    /// </summary>
    public StaticString NetProgressProperty
    {
        get
        {
            if (this.IsTraceOperation)
            {
                return SimulationProperties.Empire.NetTraceOperationProgress;
            }

            return SimulationProperties.Empire.NetHackingOperationProgress;
        }
    }

    /// <summary>
    /// Raised by ClientFinalize after IsFinalized is set. Operations queued behind this one, the
    /// traced operation of a trace, and a trace's own traced-operation link subscribe to it.
    /// </summary>
    public event EventHandler OnFinalized;

    /// <summary>
    /// Raised at the end of ApplyReroute; tracing operations use it to check whether their start
    /// node is still on the path.
    /// </summary>
    public event Action OnRerouted;

    /// <summary>
    /// Raised once by ClientUpdate when Game.Time reaches OutcomeTimeLimit.
    /// </summary>
    public event Action OnHackingOperationOutcomeTimerFinished;

    /// <summary>
    /// Raised when a blocking operation finalizes, both directly from TracingOperation_OnFinalized
    /// and from ClientUpdate when it consumes blockingOperationsChanged.
    /// </summary>
    public event EventHandler OnBlockingOperationFinalized;

    /// <summary>
    /// Resolves the colonized system a target stands for. A colony resolves to itself unless its
    /// empire is a LesserEmpire. A mothership resolves to its exploited system, which may be null.
    /// A star system node resolves to the colony registered at its position. Any other target, or a
    /// lesser-empire colony, gives null.
    /// </summary>
    public static ColonizedStarSystem GetTargetSystem(IHackingOperationTarget target)
    {
        if (target is ColonizedStarSystem)
        {
            ColonizedStarSystem colonizedStarSystem = (ColonizedStarSystem)target;
            if (!(colonizedStarSystem.Empire is LesserEmpire))
            {
                return colonizedStarSystem;
            }
        }
        else if (target is Mothership)
        {
            Mothership mothership = (Mothership)target;
            return mothership.ExploitedStarSystem;
        }
        else if (target is StarSystemNode)
        {
            StarSystemNode starSystemNode = (StarSystemNode)target;
            IColonizedStarSystemRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(service);
            ColonizedStarSystem result;
            if (service.TryGetColony(starSystemNode.NodePosition, out result))
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Resolves the star system node for a target: a node is returned as itself, a colony through
    /// its Node, and a mothership through its garrison's game node when that node is a
    /// StarSystemNode; otherwise null.
    /// </summary>
    public static StarSystemNode GetTargetNode(IHackingOperationTarget target)
    {
        if (target is StarSystemNode)
        {
            return (StarSystemNode)target;
        }

        if (target is ColonizedStarSystem)
        {
            ColonizedStarSystem colonizedStarSystem = (ColonizedStarSystem)target;
            return colonizedStarSystem.Node;
        }

        if (target is Mothership)
        {
            Mothership mothership = (Mothership)target;
            return mothership.Garrison.GetGameNode() as StarSystemNode;
        }

        return null;
    }

    /// <summary>
    /// Joins a committed path with a newly found one and cuts out loops. It finds the earliest base
    /// position that occurs in addedPath (using its last occurrence there), keeps the base path
    /// before it and appends addedPath from that occurrence. Example: base [A,B,C] and added
    /// [C,B,F] find B at base index 1 and added index 1, giving [A] + [B,F] = [A,B,F]. With no
    /// shared position, the whole base is kept and addedPath is appended from index 1.
    /// </summary>
    public static NodePosition[] CombinePaths(NodePosition[] basePath, NodePosition[] addedPath)
    {
        int basePrefixLength = basePath.Length;
        int addedPathStartIndex = 1;
        HackingOperation.pathCache.Clear();
        HackingOperation.pathCache.AddRange(addedPath);
        for (int i = 0; i < basePath.Length; i++)
        {
            // LastIndexOf picks the latest point where the added path returns to this base node,
            // so anything it visited before that return is dropped.
            int sharedNodeIndex = HackingOperation.pathCache.LastIndexOf(basePath[i]);
            if (sharedNodeIndex != -1)
            {
                basePrefixLength = i;
                addedPathStartIndex = sharedNodeIndex;
                break;
            }
        }

        HackingOperation.pathCache.Clear();
        for (int j = 0; j < basePrefixLength; j++)
        {
            HackingOperation.pathCache.Add(basePath[j]);
        }

        for (int k = addedPathStartIndex; k < addedPath.Length; k++)
        {
            HackingOperation.pathCache.Add(addedPath[k]);
        }

        return HackingOperation.pathCache.ToArray();
    }

    /// <summary>
    /// Copies nodePositions into NodePositions and builds fresh, unfinished steps from it, so
    /// currentStepIndex starts at 0. Only GUIDs are taken from start and target; Start, Target and
    /// the services stay unset until LoadGame runs.
    /// </summary>
    public HackingOperation(GameEntityGUID guid, IHackingOperationStart start, IHackingOperationTarget target, NodePosition[] nodePositions)
    {
        this.GUID = guid;
        this.startGUID = start.GUID;
        this.targetGUID = target.GUID;
        this.NodePositions = new NodePosition[nodePositions.Length];
        Array.Copy(nodePositions, this.NodePositions, nodePositions.Length);
        this.BuildPath(this.NodePositions);
        this.EmpireIndex = start.Empire.Index;
    }

    /// <summary>
    /// Creates a trace operation; LoadGame later uses tracedOperationGUID to find the traced
    /// operation and register this trace with it.
    /// </summary>
    public HackingOperation(GameEntityGUID guid, IHackingOperationStart start, IHackingOperationTarget target, NodePosition[] nodePositions, GameEntityGUID tracedOperationGUID) : this(guid, start, target, nodePositions)
    {
        this.tracedOperationGUID = tracedOperationGUID;
    }

    /// <summary>
    /// Leaves every field at its default; LoadGame needs startGUID, targetGUID and Steps, which
    /// SerializeAttributes and SerializeElements assign.
    /// </summary>
    public HackingOperation()
    {
    }

    /// <summary>
    /// Each attribute is assigned from the serializer's return value, and null outcome names are
    /// passed as StaticString.Empty. currentStepIndex, NodePositions and entity references are not
    /// stored here; LoadGame rebuilds them.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.startGUID = serializer.SerializeAttribute<GameEntityGUID>("StartGUID", this.startGUID);
        this.targetGUID = serializer.SerializeAttribute<GameEntityGUID>("TargetGUID", this.targetGUID);
        this.tracedOperationGUID = serializer.SerializeAttribute<GameEntityGUID>("LinkedOperationGUID", this.tracedOperationGUID);
        this.SelectedOutcomeDefinitionName = serializer.SerializeAttribute<StaticString>("SelectedOutcomeDefinitionName", this.SelectedOutcomeDefinitionName ?? StaticString.Empty);
        this.SelectedOutcomeParameter = serializer.SerializeAttribute<StaticString>("SelectedOutcomeParameter", this.SelectedOutcomeParameter ?? StaticString.Empty);
        this.HadNoOutcomesAtCompletion = serializer.SerializeAttribute<bool>("HadNoOutcomesAtCompletion", this.HadNoOutcomesAtCompletion);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The Polymorphic option keeps the concrete move and node step types, which LoadGame and
        // ReroutePath tell apart.
        this.Steps = serializer.SerializeElement<HackingOperationStep>("Steps", this.Steps, SerializationOption.Polymorphic);
        uint versionNumber = versionProvider.GetVersionNumber();
        // Data written before version 1 has no RevealedSystemGUIDs element, so the list stays
        // empty.
        if (versionNumber >= 1u)
        {
            this.revealedSystemGUIDs = serializer.SerializeElement<GameEntityGUID>("RevealedSystemGUIDs", this.revealedSystemGUIDs);
        }
    }

    /// <summary>
    /// Subscribes to the target mothership's attach and visibility changes and, when the starting
    /// empire lacks wormhole technology, to its technology unlocks. Each of these events can call
    /// RerouteToNewMothershipPositionIfPossible; StopWaitingForMothership removes the subscriptions
    /// again.
    /// </summary>
    private void StartWaitingForMothership()
    {
        this.TargetMothership.OnAttachStatusChanged += new Action(this.TargetMothership_OnAttachStatusChanged);
        this.TargetMothership.OnVisibilityLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.TargetMothership_OnVisibilityLayerChanged);
        Game.AssertNotNull(this.Start);
        Game.AssertNotNull(this.Start.Empire);
        if (!this.Start.Empire.HasWormholeTechnology)
        {
            this.departmentOfScience = this.Start.Empire.GetAgency<DepartmentOfScience>();
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked += new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
            }
        }
    }

    /// <summary>
    /// Removes only what was subscribed: it checks TargetMothership and departmentOfScience, and
    /// clearing departmentOfScience records that the technology subscription is gone.
    /// </summary>
    private void StopWaitingForMothership()
    {
        if (this.TargetMothership != null)
        {
            this.TargetMothership.OnAttachStatusChanged -= new Action(this.TargetMothership_OnAttachStatusChanged);
            this.TargetMothership.OnVisibilityLayerChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.TargetMothership_OnVisibilityLayerChanged);
        }

        if (this.departmentOfScience != null)
        {
            this.departmentOfScience.TechnologyUnlocked -= new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
            this.departmentOfScience = null;
        }
    }

    /// <summary>
    /// Redirects the operation to the mothership's current node once the mothership is attached and
    /// its exploited system's node is Known to the starting empire. It collects the committed
    /// positions and truncates the path if a move step already heads to the mothership's node.
    /// Otherwise it pathfinds from the current step's node and joins both paths with CombinePaths.
    /// The hacking service applies the new path and waiting stops; if no path is found, the
    /// subscriptions stay and a later event retries.
    /// </summary>
    private void RerouteToNewMothershipPositionIfPossible()
    {
        if (!this.TargetMothership.IsAttached)
        {
            return;
        }

        Empire empire = this.Start.Empire;
        View.AssertNotNull(empire);
        if (this.TargetMothership.ExploitedStarSystem.Node.Visibility[empire] < EntityVisibility.Layer.Known)
        {
            return;
        }

        this.nodePositionsCache.Clear();
        this.nodePositionsCache.Add(this.Start.NodePosition);
        // Walks only move steps (even indexes). Example: start A, steps M(A→B), N(B), M(B→C),
        // N(C), M(C→D), N(D) and currentStepIndex 3. B and C are added, and D is not, because 4 >
        // 3, giving [A,B,C]. Had D been the mothership's node, the path [A,B,C,D] would be used at
        // once.
        int i = 0;
        int stepCount = this.Steps.Length;
        while (i < stepCount)
        {
            HackingOperationStep hackingOperationStep = this.Steps[i];
            if (hackingOperationStep.GameNode.NodePosition == this.TargetMothership.NodePosition)
            {
                this.nodePositionsCache.Add(hackingOperationStep.GameNode.NodePosition);
                NodePosition[] reroutedPath = this.nodePositionsCache.ToArray();
                this.hackingService.RerouteHackingOperation(this, reroutedPath, this.Target);
                this.StopWaitingForMothership();
                return;
            }

            if (i <= this.currentStepIndex)
            {
                this.nodePositionsCache.Add(hackingOperationStep.GameNode.NodePosition);
            }

            i += 2;
        }

        float hackingWarpSpeed = empire.GetPropertyValue(SimulationProperties.Empire.HackingWarpSpeed);
        float hackingNonWarpSpeed = empire.GetPropertyValue(SimulationProperties.Empire.HackingNonWarpSpeed);
        // The non-warp hacking speed is passed as the warp speed only when the empire has a
        // positive base wormhole speed; otherwise that argument is 0.
        float warpSpeed = 0f;
        if (empire.BaseWormholeSpeed > 0f)
        {
            warpSpeed = hackingNonWarpSpeed;
        }

        float maximumFreeMoveRange = empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingFreeMoveRange);
        PathfindingData data = new PathfindingData(hackingWarpSpeed, hackingNonWarpSpeed, warpSpeed, 0f, maximumFreeMoveRange, empire.Index);
        PathfindingRequestSettings flags = new PathfindingRequestSettings(PathfindingFlags.Hacking, 0L);
        // The predicate keeps the new segment from passing through any position already in
        // nodePositionsCache.
        flags.ValidatePredicate = new PathfindingAStar.ValidatePredicate(this.PathfindingValidationPredicateForEdition);
        IPathfindingService service = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
        Game.AssertNotNull(service);
        Game.AssertNotNull(this.CurrentStep);
        GalaxyPath galaxyPath = service.FindPath(data, this.CurrentStep.GameNode.NodePosition, this.TargetMothership.NodePosition, flags);
        if (galaxyPath == null)
        {
            return;
        }

        // In the traced example the cache ends with C and the path from C starts with C, so
        // CombinePaths yields [A,B,C] followed by the rest of the found path.
        NodePosition[] newPositions = HackingOperation.CombinePaths(this.nodePositionsCache.ToArray(), galaxyPath.PathPositions);
        this.hackingService.RerouteHackingOperation(this, newPositions, this.Target);
        this.StopWaitingForMothership();
    }

    /// <summary>
    /// Returns false for any position in nodePositionsCache, found by linear scan; the other
    /// arguments are ignored.
    /// </summary>
    private bool PathfindingValidationPredicateForEdition(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
    {
        int i = 0;
        int count = this.nodePositionsCache.Count;
        while (i < count)
        {
            if (this.nodePositionsCache[i] == evaluatedPosition)
            {
                return false;
            }

            i++;
        }

        return true;
    }

    /// <summary>
    /// Acts only once the starting empire has wormhole technology. It then removes its own
    /// subscription, so it runs at most once per wait, and attempts the reroute.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
    {
        if (!this.Start.Empire.HasWormholeTechnology)
        {
            return;
        }

        this.departmentOfScience.TechnologyUnlocked -= new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
        this.departmentOfScience = null;
        this.RerouteToNewMothershipPositionIfPossible();
    }

    /// <summary>
    /// Ignores detaching; the reroute itself also requires IsAttached.
    /// </summary>
    private void TargetMothership_OnAttachStatusChanged()
    {
        if (!this.TargetMothership.IsAttached)
        {
            return;
        }

        this.RerouteToNewMothershipPositionIfPossible();
    }

    /// <summary>
    /// Reacts only when the starting empire's visibility of the mothership reaches Known or higher.
    /// </summary>
    private void TargetMothership_OnVisibilityLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        if (e.MajorEmpire != this.Start.Empire)
        {
            return;
        }

        if (e.Layer < EntityVisibility.Layer.Known)
        {
            return;
        }

        this.RerouteToNewMothershipPositionIfPossible();
    }

    public int GetStartNodeIndex()
    {
        return this.StartNode.NodePosition.NodeIndex;
    }

    public int GetTargetNodeIndex()
    {
        return this.TargetNode.NodePosition.NodeIndex;
    }

    /// <summary>
    /// Returns each step's node index in step order, for move and node steps alike.
    /// </summary>
    public int[] GetStepNodeIndexes()
    {
        int[] stepNodeIndexes = new int[this.Steps.Length];
        for (int i = 0; i < stepNodeIndexes.Length; i++)
        {
            stepNodeIndexes[i] = this.Steps[i].Position.NodeIndex;
        }

        return stepNodeIndexes;
    }

    /// <summary>
    /// Resolves Start and Target from their GUIDs, hooks the start and target systems' state
    /// changes, and either sets TargetSystem or begins waiting for a mothership. It then rebuilds
    /// NodePositions, StartNode and TargetNode, and loads the steps while recomputing
    /// currentStepIndex and the reached nodes. It also subscribes to entity removals, queues the
    /// operation at the target node if it had already completed, and links a trace to its traced
    /// operation, which the hacking service must already know.
    /// </summary>
    public void LoadGame(Game game)
    {
        IGameEntityRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);
        IHackingOperationStart startEntity;
        if (!service.TryGetValue<IHackingOperationStart>(this.startGUID, out startEntity))
        {
            Game.LogError("Could not retrieve entity (IHackingOperationStart) #{0}", new object[]
            {
                this.startGUID
            });
        }

        IHackingOperationTarget targetEntity;
        if (!service.TryGetValue<IHackingOperationTarget>(this.targetGUID, out targetEntity))
        {
            Game.LogError("Could not retrieve entity (IHackingOperationTarget) #{0}", new object[]
            {
                this.targetGUID
            });
        }

        this.Start = startEntity;
        this.Target = targetEntity;
        // startEntity can be null if lookup failed; this line would then throw, as the error above only
        // logs.
        this.EmpireIndex = startEntity.Empire.Index;
        this.startSystem = (this.Start as ColonizedStarSystem);
        if (this.startSystem != null)
        {
            this.startSystem.OnStarSystemStateChanged += new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_OnStarSystemStateChanged);
        }

        this.TargetMothership = (this.Target as Mothership);
        if (this.TargetMothership != null)
        {
            // A mothership target is usable only while its exploited system exists and that
            // system's node is Known to the starting empire. Otherwise TargetSystem stays null,
            // which makes IsTargetingInvalidMothership true until a reroute.
            if (this.TargetMothership.ExploitedStarSystem != null && this.TargetMothership.ExploitedStarSystem.Node.Visibility[this.Start.Empire] >= EntityVisibility.Layer.Known)
            {
                this.TargetSystem = this.TargetMothership.ExploitedStarSystem;
            }
            else
            {
                this.StartWaitingForMothership();
            }
        }
        else
        {
            this.TargetSystem = (this.Target as ColonizedStarSystem);
            if (this.TargetSystem != null)
            {
                this.TargetSystem.OnStarSystemStateChanged += new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_OnStarSystemStateChanged);
            }
        }

        this.positioningService = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
        Game.AssertNotNull(this.positioningService);
        // Must run after Start is set, because the first node position is taken from
        // Start.NodePosition.
        this.ExtractNodePositionsFromSteps();
        Game.AssertNotNull(this.NodePositions);
        Game.Assert(this.NodePositions.Length >= 2, "No NodePositions...");
        this.StartNode = this.positioningService.GetGameNode(this.NodePositions[0]);
        Game.AssertNotNull(this.StartNode);
        this.TargetNode = this.positioningService.GetGameNode(this.NodePositions[this.NodePositions.Length - 1]);
        Game.AssertNotNull(this.TargetNode);
        // currentStepIndex becomes one past the last finished step, and a node step counts as
        // reached when it is finished or in progress. Example with M0 finished and N1 not: at i=0
        // the index becomes 1; at i=1 the check 1 >= 1 holds and N1's node is registered; at i=2
        // it fails.
        for (int i = 0; i < this.Steps.Length; i++)
        {
            this.Steps[i].LoadGame(game);
            if (this.Steps[i].IsFinished)
            {
                this.currentStepIndex = i + 1;
            }

            if (this.currentStepIndex >= i && this.Steps[i] is NodeHackingOperationStep)
            {
                GameNode gameNode = this.positioningService.GetGameNode(this.Steps[i].Position);
                this.reachedNodes.Add(gameNode);
                gameNode.HackingOperationsPassingThrough.Add(this);
            }
        }

        this.entityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(this.entityRepositoryService);
        this.entityRepositoryService.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.EntityRepositoryService_GameEntityRepositoryChange);
        this.hackingService = Cyrotor.Unity.Framework.Services.GetService<IHackingService>();
        Game.AssertNotNull(this.hackingService);
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(database);
        // An operation saved after completion goes back into the target node's waiting queue, with
        // traces and ordinary operations in separate lists; queue order then follows the order in
        // which operations load.
        if (this.currentStepIndex >= this.Steps.Length)
        {
            if (this.IsTraceOperation)
            {
                this.TargetNode.TraceOperationsWaitingForOutcome.Add(this);
            }
            else
            {
                this.TargetNode.HackingOperationsWaitingForOutcome.Add(this);
            }

            this.TargetNode.NotifyHackingChanged();
        }

        // Registration runs from the trace's side: the traced operation adds this trace to
        // tracingOperations, and this trace listens for the traced operation's finalization and
        // reroutes.
        if (this.tracedOperationGUID.IsValid)
        {
            this.tracedOperation = this.hackingService.GetHackingOperationByGUID(this.tracedOperationGUID);
            Game.AssertNotNull(this.tracedOperation);
            this.tracedOperation.AddTracingOperation(this);
            this.tracedOperation.OnFinalized += new EventHandler(this.TracedOperation_OnFinalized);
            this.tracedOperation.OnRerouted += new Action(this.TracedOperation_OnRerouted);
        }
    }

    /// <summary>
    /// Undoes LoadGame: it clears references, drops every event subscription, removes the operation
    /// from its target node's queues and from every reached node, and releases all steps. The Steps
    /// array itself stays set.
    /// </summary>
    public void Release()
    {
        this.Start = null;
        this.Target = null;
        this.NodePositions = null;
        this.StartNode = null;
        this.StopWaitingForMothership();
        this.TargetMothership = null;
        if (this.startSystem != null)
        {
            this.startSystem.OnStarSystemStateChanged -= new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_OnStarSystemStateChanged);
            this.startSystem = null;
        }

        if (this.TargetSystem != null)
        {
            this.TargetSystem.OnStarSystemStateChanged -= new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_OnStarSystemStateChanged);
            this.TargetSystem = null;
        }

        if (this.TargetNode != null)
        {
            // Both queues are cleared, because removal from a list that lacks the operation has no
            // effect.
            this.TargetNode.TraceOperationsWaitingForOutcome.Remove(this);
            this.TargetNode.HackingOperationsWaitingForOutcome.Remove(this);
            this.TargetNode.NotifyHackingChanged();
            this.TargetNode = null;
        }

        if (this.tracedOperation != null)
        {
            this.tracedOperation.RemoveTracingOperation(this);
            this.tracedOperation.OnFinalized -= new EventHandler(this.TracedOperation_OnFinalized);
            this.tracedOperation.OnRerouted -= new Action(this.TracedOperation_OnRerouted);
            this.tracedOperation = null;
        }

        int i = 0;
        int count = this.reachedNodes.Count;
        while (i < count)
        {
            this.reachedNodes[i].HackingOperationsPassingThrough.Remove(this);
            this.reachedNodes[i].NotifyHackingChanged();
            i++;
        }

        for (int j = 0; j < this.Steps.Length; j++)
        {
            this.Steps[j].Release();
        }

        if (this.entityRepositoryService != null)
        {
            this.entityRepositoryService.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.EntityRepositoryService_GameEntityRepositoryChange);
            this.entityRepositoryService = null;
        }

        if (this.hackingOperationDelayingOutcome != null)
        {
            this.hackingOperationDelayingOutcome.OnFinalized -= new EventHandler(this.HackingOperationDelayingOutcome_OnFinalized);
            this.hackingOperationDelayingOutcome = null;
        }

        this.encounteredBackdoorProtections.Clear();
        this.hackingService = null;
        this.positioningService = null;
    }

    /// <summary>
    /// Handles a completed operation at turn start. It reveals ghost systems at the target to the
    /// starting empire and re-checks that an outcome is still valid. If one is, the operation
    /// either starts the outcome timer when it heads its node's queue or waits for the operation
    /// ahead. An operation flagged with no outcome is cancelled at the end.
    /// </summary>
    public void ClientBeginTurn()
    {
        if (this.IsTargetingInvalidMothership)
        {
            return;
        }

        if (this.currentStepIndex == this.Steps.Length)
        {
            // A ghost colony target that the empire does not yet know is raised to Known and
            // recorded in revealedSystemGUIDs.
            if (this.Target is ColonizedStarSystem && this.TargetSystem.State == StarSystemState.Ghost && this.TargetSystem.Visibility[this.Start.Empire] < EntityVisibility.Layer.Known)
            {
                this.TargetSystem.Visibility.SetLayer(this.Start.Empire, EntityVisibility.Layer.Known, false, false);
                this.revealedSystemGUIDs.Add(this.TargetSystem.GUID);
            }

            // For a bare node target, every ghost colony registered at that position is revealed
            // the same way.
            if (this.Target is StarSystemNode)
            {
                IColonizedStarSystemRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
                Game.AssertNotNull(service);
                foreach (ColonizedStarSystem systemAtTarget in service.GetValues(this.TargetNode.NodePosition))
                {
                    if (systemAtTarget.State == StarSystemState.Ghost && systemAtTarget.Visibility[this.Start.Empire] < EntityVisibility.Layer.Known)
                    {
                        systemAtTarget.Visibility.SetLayer(this.Start.Empire, EntityVisibility.Layer.Known, false, false);
                        this.revealedSystemGUIDs.Add(systemAtTarget.GUID);
                    }
                }
            }

            if (!this.HadNoOutcomesAtCompletion)
            {
                StaticString outcomeName;
                StaticString parameter;
                this.GetSelectedOrBestValidOutcome(out outcomeName, out parameter);
                // The choice made in ClientEndTurn may have become invalid since then; if none is
                // left, the flag is set here and the check below cancels in the same call.
                if (StaticString.IsNullOrEmpty(outcomeName))
                {
                    IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                    Game.AssertNotNull(eventService);
                    eventService.Notify(new EventHackingOperationOutcomesInvalid(this.Start.Empire, this.TargetNode, this));
                    this.HadNoOutcomesAtCompletion = true;
                }
                else
                {
                    // Only the first operation in the queue starts its timer; any other subscribes
                    // to the OnFinalized of the operation just ahead. Example: queue [X, this, Y]
                    // makes X the delaying operation of this, and this the delaying operation of
                    // Y.
                    List<HackingOperation> waitingOperations = (!this.IsTraceOperation) ? this.TargetNode.HackingOperationsWaitingForOutcome : this.TargetNode.TraceOperationsWaitingForOutcome;
                    int queueIndex = waitingOperations.IndexOf(this);
                    Game.Assert(queueIndex != -1, "{0} has been improperly completed.", new object[]
                    {
                        this
                    });
                    if (queueIndex == 0)
                    {
                        this.StartTimerIFN();
                    }
                    else
                    {
                        this.hackingOperationDelayingOutcome = waitingOperations[queueIndex - 1];
                        Game.Assert(!this.hackingOperationDelayingOutcome.IsFinalized);
                        this.hackingOperationDelayingOutcome.OnFinalized += new EventHandler(this.HackingOperationDelayingOutcome_OnFinalized);
                    }
                }
            }
        }

        // Covers both the flag set just above and one set earlier by ClientEndTurn.
        if (this.HadNoOutcomesAtCompletion)
        {
            this.hackingService.CancelHackingOperation(this);
            return;
        }
    }

    /// <summary>
    /// Runs the deferred reaction to a blocking operation's finalization, then fires the outcome
    /// timer once Game.Time reaches OutcomeTimeLimit.
    /// </summary>
    public void ClientUpdate()
    {
        if (this.blockingOperationsChanged)
        {
            this.blockingOperationsChanged = false;
            // Both the delaying operation and every completed tracing operation must be gone
            // before the timer starts.
            if (!this.IsOtherActionDelayingOutcome && !this.IsTraceDelayingOutcome)
            {
                this.StartTimerIFN();
            }

            if (this.OnBlockingOperationFinalized != null)
            {
                this.OnBlockingOperationFinalized(this, new EventArgs());
            }
        }

        if (this.OutcomeTimeLimit > 0.0 && Game.Time >= this.OutcomeTimeLimit)
        {
            // Resetting to 0 makes the timer event fire only once.
            this.OutcomeTimeLimit = 0.0;
            if (this.OnHackingOperationOutcomeTimerFinished != null)
            {
                this.OnHackingOperationOutcomeTimerFinished();
            }
        }
    }

    /// <summary>
    /// Spends the empire's net progress on steps in order, possibly finishing several in one turn.
    /// On completion it selects an outcome, reports success and queues the operation at the target
    /// node. For a mothership target that is not usable, it only retries the reroute.
    /// </summary>
    public void ClientEndTurn()
    {
        if (this.IsTargetingInvalidMothership)
        {
            this.RerouteToNewMothershipPositionIfPossible();
            return;
        }

        Game.Assert(!this.IsFinalized);
        Empire empire = this.Start.Empire;
        float remainingProgress = empire.GetPropertyValue(this.NetProgressProperty);
        IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        Game.AssertNotNull(service);
        // 1E-45f rounds to the smallest positive float, so the loop continues while any positive
        // progress and any unfinished step remain.
        while (remainingProgress > 1E-45f && this.currentStepIndex < this.Steps.Length)
        {
            HackingOperationStep hackingOperationStep = this.Steps[this.currentStepIndex];
            float speedMultiplier = hackingOperationStep.GetSpeedMultiplier(empire);
            // A step with a non-positive multiplier stops progress for this turn, and the
            // remaining progress is not kept.
            if (speedMultiplier <= 0f)
            {
                break;
            }

            float requiredProgress = hackingOperationStep.GetRequiredProgress(empire);
            // Progress is converted per step by its speed multiplier. Leftover progress carries
            // into the next step in the same turn: with remainingProgress = 10, multiplier 2, Stock 4 and
            // required 10, the step needs 6 = 3 raw progress, leaving remainingProgress = 7 for the next step.
            if (hackingOperationStep.Stock + remainingProgress * speedMultiplier >= requiredProgress)
            {
                float missingProgress = requiredProgress - hackingOperationStep.Stock;
                remainingProgress -= missingProgress / speedMultiplier;
                hackingOperationStep.Stock = requiredProgress;
                hackingOperationStep.IsFinished = true;
                // Finishing a node step reports leaving its node and raises the node-step event
                // with the required progress.
                if (hackingOperationStep is NodeHackingOperationStep)
                {
                    this.NotifyNodeLeft(hackingOperationStep.Position);
                    service.Notify(new EventHackingOperationNodeStepComplete(this.Start.Empire, hackingOperationStep.GameNode, this, requiredProgress));
                }
                else
                {
                    service.Notify(new EventHackingOperationMoveStepComplete(this.Start.Empire, hackingOperationStep.GameNode, this));
                }

                this.currentStepIndex++;
                // After a move step, the following node step is entered through NotifyNodeReached
                // with the move step's position, which BuildPath makes equal to that node's
                // position.
                if (this.currentStepIndex < this.Steps.Length)
                {
                    HackingOperationStep nextStep = this.Steps[this.currentStepIndex];
                    if (nextStep is NodeHackingOperationStep)
                    {
                        this.NotifyNodeReached(hackingOperationStep.Position);
                    }
                }
            }
            else
            {
                // Partial progress is converted by the multiplier and stored in the step's stock
                // for later turns.
                hackingOperationStep.Stock += remainingProgress * speedMultiplier;
                remainingProgress = 0f;
            }
        }

        // Runs on the turn the last step finishes. The chosen outcome overwrites the player's
        // selection, and a trace reports success to diplomacy before outcome validity is checked.
        if (this.currentStepIndex == this.Steps.Length)
        {
            Game.Log("[Hacking][CliendEndTurn] the operation {0} finished its progress, processing default outcome selection", new object[]
            {
                this
            });
            StaticString outcomeName;
            StaticString parameter;
            this.GetSelectedOrBestValidOutcome(out outcomeName, out parameter);
            this.SelectedOutcomeDefinitionName = outcomeName;
            this.SelectedOutcomeParameter = parameter;
            if (this.IsTraceOperation)
            {
                IContextualDiplomacyService contextualDiplomacyService = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
                Game.AssertNotNull(contextualDiplomacyService);
                contextualDiplomacyService.NotifyTraceSuccessful(this);
            }

            // With no valid outcome, HadNoOutcomesAtCompletion is set, so the next ClientBeginTurn
            // cancels the operation.
            if (StaticString.IsNullOrEmpty(this.SelectedOutcomeDefinitionName))
            {
                service.Notify(new EventHackingOperationOutcomesInvalid(this.Start.Empire, this.TargetNode, this));
                this.HadNoOutcomesAtCompletion = true;
            }
            else
            {
                if (this.IsTraceOperation)
                {
                    // A successful trace reveals the traced operation's start entity to this
                    // empire when that entity has visibility and is below Known.
                    IVisibleEntity visibleEntity = this.tracedOperation.Start as IVisibleEntity;
                    if (visibleEntity != null && visibleEntity.Visibility[empire] < EntityVisibility.Layer.Known)
                    {
                        visibleEntity.Visibility.SetLayer(empire, EntityVisibility.Layer.Known, false, false);
                    }

                    service.Notify(new EventHackingOperationTraceSuccessful(this.Start.Empire, this.tracedOperation.Start.Empire, this));
                }
                else
                {
                    service.Notify(new EventHackingOperationSuccessful(this.Start.Empire, this.TargetNode, this));
                }

                service.Notify(new EventHackingOperationOutcomeSelection(this.Start.Empire, this.TargetNode, this));
                // ClientBeginTurn later looks up this queue entry; a duplicate entry is asserted
                // against.
                if (this.IsTraceOperation)
                {
                    Game.Assert(!this.TargetNode.TraceOperationsWaitingForOutcome.Contains(this), "Trying to register operation {0} in TraceOperationsWaitingForOutcome for node {1}, but it is already registered!", new object[]
                    {
                        this,
                        this.TargetNode
                    });
                    this.TargetNode.TraceOperationsWaitingForOutcome.Add(this);
                }
                else
                {
                    Game.Assert(!this.TargetNode.HackingOperationsWaitingForOutcome.Contains(this), "Trying to register operation {0} in TraceOperationsWaitingForOutcome for node {1}, but it is already registered!", new object[]
                    {
                        this,
                        this.TargetNode
                    });
                    this.TargetNode.HackingOperationsWaitingForOutcome.Add(this);
                }

                this.TargetNode.NotifyHackingChanged();
            }
        }
    }

    /// <summary>
    /// Marks the node at position as reached. A trace also discovers every backdoor on the node not
    /// yet visible to its empire, with one event per backdoor. The node then lists this operation
    /// as passing through and is told to refresh, and the hacking service is notified.
    /// </summary>
    public void NotifyNodeReached(NodePosition position)
    {
        GameNode gameNode = this.positioningService.GetGameNode(position);
        Game.AssertNotNull(gameNode);
        if (this.IsTraceOperation)
        {
            int i = 0;
            int count = gameNode.HackingOperationBackdoors.Count;
            while (i < count)
            {
                HackingOperationBackdoor hackingOperationBackdoor = gameNode.HackingOperationBackdoors[i];
                if (!hackingOperationBackdoor.Visibility[this.EmpireIndex])
                {
                    IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                    Game.AssertNotNull(service);
                    service.Notify(new EventHackingOperationBackdoorDiscovered(this.Start.Empire, hackingOperationBackdoor.Empire, hackingOperationBackdoor.GameNode, hackingOperationBackdoor));
                    hackingOperationBackdoor.Visibility[this.EmpireIndex] = true;
                }

                i++;
            }
        }

        this.reachedNodes.Add(gameNode);
        gameNode.HackingOperationsPassingThrough.Add(this);
        gameNode.NotifyHackingChanged();
        this.hackingService.NotifyHackingOperationReachedNode(this, gameNode);
    }

    /// <summary>
    /// Only forwards to the hacking service; the node keeps this operation in
    /// HackingOperationsPassingThrough until Release.
    /// </summary>
    public void NotifyNodeLeft(NodePosition position)
    {
        this.hackingService.NotifyHackingOperationLeftNode(this, position);
    }

    /// <summary>
    /// Cancellation and termination both end in ClientFinalize; any difference lies with the
    /// caller.
    /// </summary>
    public void ClientCancel()
    {
        this.ClientFinalize();
    }

    public void ClientTerminate()
    {
        this.ClientFinalize();
    }

    /// <summary>
    /// Leaves the node of an in-progress node step, sets IsFinalized and raises OnFinalized.
    /// IsFinalized is set first, so handlers that reach back into this operation see it as
    /// finished.
    /// </summary>
    public void ClientFinalize()
    {
        if (this.currentStepIndex < this.Steps.Length)
        {
            NodeHackingOperationStep nodeHackingOperationStep = this.Steps[this.currentStepIndex] as NodeHackingOperationStep;
            if (nodeHackingOperationStep != null)
            {
                this.NotifyNodeLeft(nodeHackingOperationStep.Position);
            }
        }

        this.IsFinalized = true;
        if (this.OnFinalized != null)
        {
            this.OnFinalized(this, new EventArgs());
        }
    }

    /// <summary>
    /// Keeps the player's selection when it is still valid with its parameter, or with the first
    /// valid parameter when the definition takes one. Otherwise it picks the highest-priority
    /// visible definition that is valid, skipping the rejected selection, and chooses a parameter
    /// for it. Both outputs are StaticString.Empty when nothing qualifies.
    /// </summary>
    public void GetSelectedOrBestValidOutcome(out StaticString outcomeName, out StaticString parameter)
    {
        List<StaticString> availableParameters = new List<StaticString>();
        IDatabase<HackingOperationOutcomeDefinition> database = Databases.GetDatabase<HackingOperationOutcomeDefinition>(false);
        Game.AssertNotNull(database);
        IHackingOperationTarget colonyOrTarget = this.GetColonyOrTarget();
        Game.AssertNotNull(colonyOrTarget);
        if (!StaticString.IsNullOrEmpty(this.SelectedOutcomeDefinitionName))
        {
            HackingOperationOutcomeDefinition hackingOperationOutcomeDefinition;
            if (database.TryGetValue(this.SelectedOutcomeDefinitionName, out hackingOperationOutcomeDefinition) && hackingOperationOutcomeDefinition.IsValid(this, this.SelectedOutcomeParameter, null))
            {
                outcomeName = this.SelectedOutcomeDefinitionName;
                parameter = this.SelectedOutcomeParameter;
                return;
            }

            // Reached when the stored selection was not found or was invalid with its parameter. A
            // found definition that takes parameters and is valid without one keeps its name, with
            // the first valid parameter instead.
            if (hackingOperationOutcomeDefinition != null && hackingOperationOutcomeDefinition.MayUseParameter && hackingOperationOutcomeDefinition.IsValid(this, null, null))
            {
                hackingOperationOutcomeDefinition.FillAvailableParameters(this.Start.Empire, colonyOrTarget, availableParameters);
                parameter = hackingOperationOutcomeDefinition.GetFirstValidParameter(this, availableParameters);
                if (!StaticString.IsNullOrEmpty(parameter))
                {
                    outcomeName = this.SelectedOutcomeDefinitionName;
                    return;
                }
            }
        }

        outcomeName = StaticString.Empty;
        parameter = StaticString.Empty;
        // Priority must strictly exceed the best so far, so at equal priority the first definition
        // in database order wins. Example: valid definitions with priorities 5, 5 and 2, in that
        // order, give the first one with priority 5; an invalid definition with priority 8 is
        // skipped.
        int bestPriority = -1;
        using (IEnumerator<HackingOperationOutcomeDefinition> enumerator = database.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                HackingOperationOutcomeDefinition outcomeDefinition = enumerator.Current;
                if (outcomeDefinition.Hidden)
                {
                    continue;
                }

                if (outcomeDefinition.Name == this.SelectedOutcomeDefinitionName)
                {
                    continue;
                }

                if (outcomeDefinition.Priority <= bestPriority)
                {
                    continue;
                }

                if (!outcomeDefinition.IsValid(this, null, null))
                {
                    continue;
                }

                if (outcomeDefinition.MayUseParameter)
                {
                    availableParameters.Clear();
                    outcomeDefinition.FillAvailableParameters(this.Start.Empire, colonyOrTarget, availableParameters);
                    // The player's parameter is reused when the definition offers and accepts it.
                    // Otherwise the first valid parameter is used, and a definition with no usable
                    // parameter is skipped.
                    if (availableParameters.Contains(this.SelectedOutcomeParameter) && outcomeDefinition.IsValid(this, this.SelectedOutcomeParameter, null))
                    {
                        parameter = this.SelectedOutcomeParameter;
                    }
                    else if (availableParameters.Count > 0)
                    {
                        parameter = outcomeDefinition.GetFirstValidParameter(this, availableParameters);
                        if (StaticString.IsNullOrEmpty(parameter))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    parameter = StaticString.Empty;
                }

                outcomeName = outcomeDefinition.Name;
                bestPriority = outcomeDefinition.Priority;
            }
        }
    }

    /// <summary>
    /// Returns null until all steps are finished. After that it returns the names of every visible
    /// definition that is valid without a parameter, in database order rather than by priority.
    /// </summary>
    public string[] GetValidOutcomes()
    {
        if (this.currentStepIndex < this.Steps.Length)
        {
            return null;
        }

        List<string> validOutcomeNames = new List<string>();
        IDatabase<HackingOperationOutcomeDefinition> database = Databases.GetDatabase<HackingOperationOutcomeDefinition>(false);
        Game.AssertNotNull(database);
        using (IEnumerator<HackingOperationOutcomeDefinition> enumerator = database.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                HackingOperationOutcomeDefinition outcomeDefinition = enumerator.Current;
                if (!outcomeDefinition.Hidden)
                {
                    if (outcomeDefinition.IsValid(this, null, null))
                    {
                        validOutcomeNames.Add((string)outcomeDefinition.Name);
                    }
                }
            }
        }

        return validOutcomeNames.ToArray();
    }

    /// <summary>
    /// Returns null until completion, or when no politics outcome is valid. Otherwise it returns
    /// the parameters that the first valid politics definition offers for Target, keeping only
    /// those that pass its validity check.
    /// </summary>
    public string[] GetPoliticsParameters()
    {
        if (this.currentStepIndex < this.Steps.Length)
        {
            return null;
        }

        HackingOperationOutcomeSetPoliticsDefinition anyValidOutcomeDefinition = this.GetAnyValidOutcomeDefinition<HackingOperationOutcomeSetPoliticsDefinition>();
        if (anyValidOutcomeDefinition == null)
        {
            return null;
        }

        this.parametersStaticStringCache.Clear();
        this.parametersStringCache.Clear();
        anyValidOutcomeDefinition.FillAvailableParameters(this.Start.Empire, this.Target, this.parametersStaticStringCache);
        int i = 0;
        int count = this.parametersStaticStringCache.Count;
        while (i < count)
        {
            if (anyValidOutcomeDefinition.IsValid(this, this.parametersStaticStringCache[i], null))
            {
                this.parametersStringCache.Add((string)this.parametersStaticStringCache[i]);
            }

            i++;
        }

        return this.parametersStringCache.ToArray();
    }

    /// <summary>
    /// Same filtering as GetPoliticsParameters, applied to the first valid technology-stealing
    /// definition.
    /// </summary>
    public string[] GetStealTechnologyParameters()
    {
        if (this.currentStepIndex < this.Steps.Length)
        {
            return null;
        }

        HackingOperationOutcomeStealTechnologyDefinition anyValidOutcomeDefinition = this.GetAnyValidOutcomeDefinition<HackingOperationOutcomeStealTechnologyDefinition>();
        if (anyValidOutcomeDefinition == null)
        {
            return null;
        }

        this.parametersStaticStringCache.Clear();
        this.parametersStringCache.Clear();
        anyValidOutcomeDefinition.FillAvailableParameters(this.Start.Empire, this.Target, this.parametersStaticStringCache);
        int i = 0;
        int count = this.parametersStaticStringCache.Count;
        while (i < count)
        {
            if (anyValidOutcomeDefinition.IsValid(this, this.parametersStaticStringCache[i], null))
            {
                this.parametersStringCache.Add((string)this.parametersStaticStringCache[i]);
            }

            i++;
        }

        return this.parametersStringCache.ToArray();
    }

    /// <summary>
    /// Returns the first definition of type T, in database order, that is valid without a
    /// parameter, or null. Unlike the other outcome queries, it does not skip hidden definitions.
    /// </summary>
    private T GetAnyValidOutcomeDefinition<T>() where T : HackingOperationOutcomeDefinition
    {
        IDatabase<HackingOperationOutcomeDefinition> database = Databases.GetDatabase<HackingOperationOutcomeDefinition>(false);
        Game.AssertNotNull(database);
        using (IEnumerator<HackingOperationOutcomeDefinition> enumerator = database.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                HackingOperationOutcomeDefinition outcomeDefinition = enumerator.Current;
                if (outcomeDefinition is T)
                {
                    if (outcomeDefinition.IsValid(this, null, null))
                    {
                        return (T)((object)outcomeDefinition);
                    }
                }
            }
        }

        return (T)((object)null);
    }

    /// <summary>
    /// Finds the first unfinished step, then walks back to the nearest node step at or before it.
    /// Example: with M0 and N1 finished and M2 not, the result is 1; with N3 in progress, it is 3.
    /// When M0 is unfinished, or every step is finished, the result is -1.
    /// </summary>
    public int GetLastReachedNodeStepIndex()
    {
        int nodeStepIndex = -1;
        for (int i = 0; i < this.Steps.Length; i++)
        {
            HackingOperationStep hackingOperationStep = this.Steps[i];
            if (!hackingOperationStep.IsFinished)
            {
                nodeStepIndex = i;
                break;
            }
        }

        while (nodeStepIndex >= 0)
        {
            NodeHackingOperationStep nodeHackingOperationStep = this.Steps[nodeStepIndex] as NodeHackingOperationStep;
            if (nodeHackingOperationStep != null)
            {
                break;
            }

            nodeStepIndex--;
        }

        return nodeStepIndex;
    }

    /// <summary>
    /// Points the operation at another target. It detaches from the old target system and node
    /// queues, then finds the new node through positioningService, which LoadGame must have set. A
    /// completed operation is queued at the end of the new node's list, and TargetSystem or
    /// mothership waiting is set up as in LoadGame.
    /// </summary>
    public void SwapTarget(IHackingOperationTarget newTarget)
    {
        Game.AssertNotNull(newTarget);
        this.targetGUID = newTarget.GUID;
        Game.Log("[Hacking] Operation#{0} target set to #{1}", new object[]
        {
            this.GUID,
            this.targetGUID
        });
        Game.AssertNotNull(this.Target);
        if (this.TargetSystem != null)
        {
            this.TargetSystem.OnStarSystemStateChanged -= new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_OnStarSystemStateChanged);
            this.TargetSystem = null;
        }

        if (this.TargetNode != null)
        {
            this.TargetNode.HackingOperationsWaitingForOutcome.Remove(this);
            this.TargetNode.TraceOperationsWaitingForOutcome.Remove(this);
            this.TargetNode.NotifyHackingChanged();
            this.TargetNode = null;
        }

        this.Target = newTarget;
        this.TargetNode = this.positioningService.GetGameNode(this.Target.NodePosition);
        if (this.TargetNode != null && this.currentStepIndex >= this.Steps.Length)
        {
            if (this.IsTraceOperation)
            {
                this.TargetNode.TraceOperationsWaitingForOutcome.Add(this);
            }
            else
            {
                this.TargetNode.HackingOperationsWaitingForOutcome.Add(this);
            }

            this.TargetNode.NotifyHackingChanged();
        }

        this.TargetMothership = (this.Target as Mothership);
        if (this.TargetMothership != null)
        {
            if (this.TargetMothership.ExploitedStarSystem != null && this.TargetMothership.ExploitedStarSystem.Node.Visibility[this.Start.Empire] >= EntityVisibility.Layer.Known)
            {
                this.TargetSystem = this.TargetMothership.ExploitedStarSystem;
            }
            else
            {
                this.StartWaitingForMothership();
            }
        }
        else
        {
            this.TargetSystem = (this.Target as ColonizedStarSystem);
            if (this.TargetSystem != null)
            {
                this.TargetSystem.OnStarSystemStateChanged += new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystem_OnStarSystemStateChanged);
            }
        }
    }

    /// <summary>
    /// Keeps all steps up to the last reached node step and rebuilds the rest from newPositions,
    /// which must match the old positions up to that node. Example: newPositions [A,B,C,X,Y] with
    /// last reached index 3 (node C). Steps 0–3 stay, old later steps are released, and M(C→X),
    /// N(X), M(X→Y), N(Y) are added, eight steps in all. With no reached node step, every step is
    /// rebuilt and progress restarts.
    /// </summary>
    public void ReroutePath(NodePosition[] newPositions)
    {
        Game game = Game.GetGame();
        Game.AssertNotNull(game);
        int lastReachedNodeStepIndex = this.GetLastReachedNodeStepIndex();
        if (lastReachedNodeStepIndex >= 0)
        {
            int capacity = (newPositions.Length - 1) * 2;
            List<HackingOperationStep> newSteps = new List<HackingOperationStep>(capacity);
            // The capacity bound keeps the retained prefix no longer than the new path's step
            // count.
            for (int i = 0; i <= lastReachedNodeStepIndex && i < capacity; i++)
            {
                newSteps.Add(this.Steps[i]);
            }

            for (int j = newSteps.Count; j < this.Steps.Length; j++)
            {
                this.Steps[j].Release();
            }

            // Each retained move/node pair accounts for one position after the start, so with
            // index 3 the pairs cover positions 1 and 2, and new steps begin at position 3.
            int firstNewPositionIndex = 1 + (lastReachedNodeStepIndex + 1) / 2;
            for (int k = firstNewPositionIndex; k < newPositions.Length; k++)
            {
                HackingOperationStep hackingOperationStep = new MoveHackingOperationStep(newPositions[k - 1], newPositions[k]);
                hackingOperationStep.LoadGame(game);
                newSteps.Add(hackingOperationStep);
                hackingOperationStep = new NodeHackingOperationStep(newPositions[k]);
                hackingOperationStep.LoadGame(game);
                newSteps.Add(hackingOperationStep);
            }

            this.Steps = newSteps.ToArray();
            this.ExtractNodePositionsFromSteps();
            // Moves past the retained node step only when it is finished; otherwise the operation
            // stays on it.
            if (lastReachedNodeStepIndex < this.Steps.Length)
            {
                NodeHackingOperationStep nodeHackingOperationStep = this.Steps[lastReachedNodeStepIndex] as NodeHackingOperationStep;
                Game.AssertNotNull(nodeHackingOperationStep);
                if (nodeHackingOperationStep.IsFinished)
                {
                    this.currentStepIndex = lastReachedNodeStepIndex + 1;
                }
            }
        }
        else
        {
            for (int l = 0; l < this.Steps.Length; l++)
            {
                this.Steps[l].Release();
            }

            this.BuildPath(newPositions);
            this.currentStepIndex = 0;
            for (int m = 0; m < this.Steps.Length; m++)
            {
                this.Steps[m].LoadGame(game);
            }

            this.NodePositions = newPositions;
        }
    }

    /// <summary>
    /// Swaps the target, then reroutes the path. A final node step that already has progress is
    /// reset to zero and made current, so hacking at the new endpoint starts over. OnRerouted then
    /// lets tracing operations re-check their start node.
    /// </summary>
    public void ApplyReroute(NodePosition[] newPositions, IHackingOperationTarget newTarget)
    {
        this.SwapTarget(newTarget);
        this.ReroutePath(newPositions);
        HackingOperationStep hackingOperationStep = this.Steps[this.Steps.Length - 1];
        if (hackingOperationStep.Stock > 0f)
        {
            hackingOperationStep.IsFinished = false;
            hackingOperationStep.Stock = 0f;
            this.currentStepIndex = this.Steps.Length - 1;
        }

        if (this.OnRerouted != null)
        {
            this.OnRerouted();
        }
    }

    /// <summary>
    /// Linear search of NodePositions.
    /// </summary>
    public bool PassesThrough(NodePosition nodePosition)
    {
        int i = 0;
        int positionCount = this.NodePositions.Length;
        while (i < positionCount)
        {
            if (this.NodePositions[i] == nodePosition)
            {
                return true;
            }

            i++;
        }

        return false;
    }

    public void AddEncounteredBackdoorProtection(BackdoorProtectionDefenseHackingProgram program)
    {
        this.encounteredBackdoorProtections.Add(program);
    }

    public void RemoveEncounteredBackdoorProtection(BackdoorProtectionDefenseHackingProgram program)
    {
        this.encounteredBackdoorProtections.Remove(program);
    }

    /// <summary>
    /// Trace operations can never be cancelled. For other operations, the starting empire must be
    /// able to launch the cancellation-cost program; a missing definition is logged and allows
    /// cancellation outright. A mothership target that is not usable skips the cost check. Any
    /// tracing operation that has completed its steps blocks cancellation, and each refusal adds
    /// its reason to failureInfos.
    /// </summary>
    public bool IsCancellable(List<FailureInfo> failureInfos = null)
    {
        if (this.IsTraceOperation)
        {
            FailureInfo.Add(FailureFlags.CannotCancelTraceOperations, failureInfos);
            return false;
        }

        if (!this.IsTargetingInvalidMothership)
        {
            IDatabase<HackingProgramDefinition> database = Databases.GetDatabase<HackingProgramDefinition>(false);
            Game.AssertNotNull(database);
            HackingProgramDefinition hackingProgramDefinition;
            if (!database.TryGetValue(TimedHackingProgram.OperationCancellationMalusReference, out hackingProgramDefinition))
            {
                Data.LogError("Could not find HackingProgramDefinition '{0}'", new object[]
                {
                    TimedHackingProgram.OperationCancellationMalusReference
                });
                return true;
            }

            if (!hackingProgramDefinition.CanBeLaunched(this.Start.Empire, null, null, false, null))
            {
                FailureInfo.Add(FailureFlags.CannotAffordOperationCancel, failureInfos);
                return false;
            }
        }

        int i = 0;
        int count = this.tracingOperations.Count;
        while (i < count)
        {
            HackingOperation hackingOperation = this.tracingOperations[i];
            if (hackingOperation.currentStepIndex >= hackingOperation.Steps.Length)
            {
                FailureInfo.Add(FailureFlags.TraceOutcomeIsBeingSelectedAgainstThisOperation, failureInfos);
                return false;
            }

            i++;
        }

        return true;
    }

    public bool HasEncounteredBackdoorProtection()
    {
        return this.encounteredBackdoorProtections.Count > 0;
    }

    public bool HasRevealedSystem(ColonizedStarSystem system)
    {
        return this.revealedSystemGUIDs.Contains(system.GUID);
    }

    /// <summary>
    /// Sums, over unfinished steps, the progress still needed divided by each step's multiplier,
    /// then divides by progress per turn and rounds up. Example: a step needing 10 with stock 4 at
    /// multiplier 2 gives 3, and a step needing 6 at multiplier 1 gives 6; at 4 per turn, ceil(9 /
    /// 4) = 3. A stalled step or an unusable mothership target gives 2147483647.
    /// </summary>
    public int GetRemainingTurns()
    {
        if (this.IsTargetingInvalidMothership)
        {
            return 2147483647;
        }

        float propertyValue = this.Start.Empire.GetPropertyValue(this.NetProgressProperty);
        float accumulatedProgress = 0f;
        float totalRequiredProgress = 0f;
        for (int i = 0; i < this.Steps.Length; i++)
        {
            HackingOperationStep hackingOperationStep = this.Steps[i];
            if (!hackingOperationStep.IsFinished)
            {
                float speedMultiplier = hackingOperationStep.GetSpeedMultiplier(this.Start.Empire);
                if (speedMultiplier <= 0f)
                {
                    return 2147483647;
                }

                accumulatedProgress += hackingOperationStep.Stock / speedMultiplier;
                totalRequiredProgress += hackingOperationStep.GetRequiredProgress(this.Start.Empire) / speedMultiplier;
            }
        }

        return (int)Math.Ceiling((double)((totalRequiredProgress - accumulatedProgress) / propertyValue));
    }

    /// <summary>
    /// Prefers TargetSystem. For planet and node targets, it looks up the colony at the target
    /// position and returns it only when it is Known to the starting empire and not owned by a
    /// LesserEmpire.
    /// </summary>
    public ColonizedStarSystem GetColonyOnTargetNode()
    {
        if (this.TargetSystem != null)
        {
            return this.TargetSystem;
        }

        if (this.Target is Planet || this.Target is StarSystemNode)
        {
            IColonizedStarSystemRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(service);
            ColonizedStarSystem result;
            if (service.TryGetColony(this.Target.NodePosition, out result) && result.Visibility[this.Start.Empire] >= EntityVisibility.Layer.Known && !(result.Empire is LesserEmpire))
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// GetSelectedOrBestValidOutcome passes this to FillAvailableParameters, falling back to the
    /// raw target when no colony qualifies.
    /// </summary>
    public IHackingOperationTarget GetColonyOrTarget()
    {
        ColonizedStarSystem colonyOnTargetNode = this.GetColonyOnTargetNode();
        if (colonyOnTargetNode != null)
        {
            return colonyOnTargetNode;
        }

        return this.Target;
    }

    /// <summary>
    /// Used in log and assert messages: the runtime type name followed by the GUID.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}#{1}", base.GetType(), this.GUID);
    }

    /// <summary>
    /// Called by a trace's LoadGame on the traced operation; the trace's later finalization then
    /// marks this operation's blocking state as changed.
    /// </summary>
    private void AddTracingOperation(HackingOperation tracingOperation)
    {
        this.tracingOperations.Add(tracingOperation);
        tracingOperation.OnFinalized += new EventHandler(this.TracingOperation_OnFinalized);
    }

    private void RemoveTracingOperation(HackingOperation tracingOperation)
    {
        tracingOperation.OnFinalized -= new EventHandler(this.TracingOperation_OnFinalized);
        this.tracingOperations.Remove(tracingOperation);
    }

    /// <summary>
    /// Turns n positions into 2 × (n − 1) unfinished steps: [A,B,C] becomes M(A→B), N(B), M(B→C),
    /// N(C). Fewer than two positions fail the assert.
    /// </summary>
    private void BuildPath(NodePosition[] nodePositions)
    {
        Game.Assert(nodePositions.Length >= 2);
        this.Steps = new HackingOperationStep[(nodePositions.Length - 1) * 2];
        for (int i = 0; i < nodePositions.Length - 1; i++)
        {
            this.Steps[i * 2] = new MoveHackingOperationStep(nodePositions[i], nodePositions[i + 1]);
            this.Steps[i * 2 + 1] = new NodeHackingOperationStep(nodePositions[i + 1]);
        }
    }

    /// <summary>
    /// Starts the outcome timer only when a session exists and its lobby enables the hacking
    /// outcome timer. The limit is the current Game.Time plus the lobby's duration, which defaults
    /// to 0 when unset.
    /// </summary>
    private void StartTimerIFN()
    {
        ISessionService service = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();
        if (service == null || service.Session == null)
        {
            return;
        }

        bool lobbyData = service.Session.GetLobbyData<bool>(LobbyData.GameSettings.HackingOutcomeTimer, false);
        if (!lobbyData)
        {
            return;
        }

        this.OutcomeTimerStart = (double)Game.Time;
        this.OutcomeTimeLimit = (double)Game.Time + (double)service.Session.GetLobbyData<float>(LobbyData.GameSettings.HackingOutcomeTimerDuration, 0f);
    }

    /// <summary>
    /// Inverse of BuildPath: Start's position comes first, then each move step's position, so four
    /// steps give three positions.
    /// </summary>
    private void ExtractNodePositionsFromSteps()
    {
        this.NodePositions = new NodePosition[this.Steps.Length / 2 + 1];
        this.NodePositions[0] = this.Start.NodePosition;
        for (int i = 0; i < this.Steps.Length; i += 2)
        {
            HackingOperationStep hackingOperationStep = this.Steps[i];
            this.NodePositions[i / 2 + 1] = hackingOperationStep.Position;
        }
    }

    /// <summary>
    /// Called when the operation ahead in the queue finalizes. It stops listening, reveals ghost
    /// colonies for node targets and re-checks the outcome. It then either cancels or sets
    /// blockingOperationsChanged, so the next ClientUpdate can start the timer. An already
    /// finalized operation only unsubscribes.
    /// </summary>
    private void HackingOperationDelayingOutcome_OnFinalized(object sender, EventArgs e)
    {
        if (this.hackingOperationDelayingOutcome != null)
        {
            this.hackingOperationDelayingOutcome.OnFinalized -= new EventHandler(this.HackingOperationDelayingOutcome_OnFinalized);
            this.hackingOperationDelayingOutcome = null;
        }

        if (this.IsFinalized)
        {
            return;
        }

        if (this.Target is StarSystemNode)
        {
            IColonizedStarSystemRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(service);
            foreach (ColonizedStarSystem systemAtTarget in service.GetValues(this.TargetNode.NodePosition))
            {
                if (systemAtTarget.State == StarSystemState.Ghost && systemAtTarget.Visibility[this.Start.Empire] < EntityVisibility.Layer.Known)
                {
                    systemAtTarget.Visibility.SetLayer(this.Start.Empire, EntityVisibility.Layer.Known, false, false);
                    this.revealedSystemGUIDs.Add(systemAtTarget.GUID);
                }
            }
        }

        StaticString outcomeName;
        StaticString parameter;
        this.GetSelectedOrBestValidOutcome(out outcomeName, out parameter);
        if (StaticString.IsNullOrEmpty(outcomeName))
        {
            IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventHackingOperationOutcomesInvalid(this.Start.Empire, this.TargetNode, this));
            this.hackingService.CancelHackingOperation(this);
        }
        else
        {
            this.blockingOperationsChanged = true;
        }
    }

    /// <summary>
    /// Cancels when the start or target entity is removed. When a mothership target's exploited
    /// system is removed instead, TargetSystem is cleared and waiting resumes, which makes
    /// IsTargetingInvalidMothership true.
    /// </summary>
    private void EntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        if (this.IsFinalized)
        {
            return;
        }

        if (e.Action == GameEntityRepositoryChangeAction.Remove)
        {
            if ((GameEntityGUID)e.GameEntityGuid == this.startGUID)
            {
                IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                Game.AssertNotNull(service);
                service.Notify(new EventHackingOperationCanceledByStartLoss(this.Start.Empire, this.StartNode, this));
                this.hackingService.CancelHackingOperation(this);
            }
            else if ((GameEntityGUID)e.GameEntityGuid == this.targetGUID)
            {
                IEventService service2 = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                Game.AssertNotNull(service2);
                service2.Notify(new EventHackingOperationCanceledByTargetLoss(this.Start.Empire, this.StartNode, this));
                this.hackingService.CancelHackingOperation(this);
            }
            else if (this.TargetMothership != null && this.TargetSystem != null && (GameEntityGUID)e.GameEntityGuid == this.TargetSystem.GUID)
            {
                this.TargetSystem = null;
                this.StartWaitingForMothership();
            }
        }
    }

    /// <summary>
    /// Shared by the start and target systems. A Lost state cancels the operation, reported as
    /// target loss when the lost system is TargetSystem and as start loss otherwise.
    /// </summary>
    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        if (this.IsFinalized)
        {
            return;
        }

        if (e.State == StarSystemState.Lost)
        {
            IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            Game.AssertNotNull(service);
            if (e.ColonizedStarSystem == this.TargetSystem)
            {
                service.Notify(new EventHackingOperationCanceledByTargetLoss(this.Start.Empire, this.StartNode, this));
            }
            else
            {
                service.Notify(new EventHackingOperationCanceledByStartLoss(this.Start.Empire, this.StartNode, this));
            }

            this.hackingService.CancelHackingOperation(this);
        }
    }

    /// <summary>
    /// A trace cannot outlive the operation it traces, so it is cancelled and the cancellation is
    /// reported as target loss.
    /// </summary>
    private void TracedOperation_OnFinalized(object sender, EventArgs e)
    {
        if (this.IsFinalized)
        {
            return;
        }

        IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        Game.AssertNotNull(service);
        service.Notify(new EventHackingOperationCanceledByTargetLoss(this.Start.Empire, this.StartNode, this));
        this.hackingService.CancelHackingOperation(this);
    }

    /// <summary>
    /// The trace survives a reroute only while the traced operation's new path still passes through
    /// this trace's start node.
    /// </summary>
    private void TracedOperation_OnRerouted()
    {
        if (this.IsFinalized)
        {
            return;
        }

        for (int i = 0; i < this.tracedOperation.NodePositions.Length; i++)
        {
            if (this.tracedOperation.NodePositions[i] == this.StartNode.NodePosition)
            {
                return;
            }
        }

        IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        Game.AssertNotNull(service);
        service.Notify(new EventHackingOperationCanceledByTargetLoss(this.Start.Empire, this.StartNode, this));
        this.hackingService.CancelHackingOperation(this);
    }

    /// <summary>
    /// Marks the blocking state for the next ClientUpdate and also raises
    /// OnBlockingOperationFinalized at once; ClientUpdate raises it again when it consumes the
    /// flag.
    /// </summary>
    private void TracingOperation_OnFinalized(object sender, EventArgs e)
    {
        this.blockingOperationsChanged = true;
        if (this.OnBlockingOperationFinalized != null)
        {
            this.OnBlockingOperationFinalized(this, new EventArgs());
        }
    }
}
