/*
 * Models one node of the galaxy map. It holds the node's position, links, docked fleets,
 * per-empire visibility and exploration, encounter data, wrecked motherships, rooting state and
 * hacking bookkeeping, and it raises events when any of these change. The public constructor
 * builds a node from galaxy data and the protected one leaves identity fields for serialization to
 * fill. Initialize creates visibility and exploration, and Load then rebuilds runtime state:
 * distances, links, docked fleets from saved GUIDs and event subscriptions. Release undoes Load.
 * Visibility layer changes drive exploration state, and reaching Localized reveals the
 * surroundings and awards hero experience; subclasses supply the name, mapping resolution and
 * arena setup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Declares serialization version 7 for this type. GameNode_SerializeElements and
/// SerializeVisibilityCondition branch on lower version numbers, which carry fewer elements. For
/// example, a version 3 save has DiscoveryStatuses, wrecked motherships and visibility conditions
/// but no guard indexes, and its roots are stored inline.
/// </summary>
[Cyrotor.Serialization.SerializationVersion(7u)]
public abstract class GameNode : IHackingOperationTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider,
    IDescriptorEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities,
    IGalaxyEntityMappingOverride, Cyrotor.Serialization.ISerializable, IGameEntityWithGalaxyPosition, IVisibleEntity, IExplorableEntity,
    IDock<Fleet>, INodePositionProvider, ILocalizedNameProvider, INodeRootsProvider, IGameEntityWithPosition,
    IHackingOperationEntity, IGameEntity
{
    /// <summary>
    /// Computed by the Influence property: Influenced whenever SystemWhichInfluences is non-null,
    /// None otherwise.
    /// </summary>
    public enum InfluenceState
    {
        None,
        Influenced
    }

    /// <summary>
    /// In this class the event is raised only by OnEncounterReported, which always passes a count
    /// of 1. It does so whether a new PastEncounter was inserted or an existing one was
    /// incremented.
    /// </summary>
    public delegate void OnPastEncounterAddedDelegate(object sender, int count);


    public static readonly StaticString OmniscienceNodesVisionRadiusKey =
        "Gameplay/Empire/OmniscienceNodesVisionRadius";

    /// <summary>
    /// Read by Exploration_OnStateChanged as the radius revealed around the node for an empire that
    /// has just localized it.
    /// </summary>
    public static readonly StaticString NodeDiscoveryVisionRadiusKey = "Gameplay/Empire/NodeDiscoveryVisionRadius";

    public static readonly StaticString OmniscienceLinksVisionRadiusKey =
        "Gameplay/Empire/OmniscienceLinksVisionRadius";

    public static readonly StaticString ArenaBackgroundVariationMaxPath = "Gameplay/Encounter/";
    public static readonly StaticString ArenaBackgroundVariationMaxSuffix = "ArenaBackgroundVariationMax";

    public static readonly StaticString StarSystemArenaBackgroundVariationMaxKey =
        "Gameplay/Encounter/StarSystemArenaBackgroundVariationMax";

    public static readonly StaticString SpecialNodeArenaBackgroundVariationMaxKey =
        "Gameplay/Encounter/SpecialNodeArenaBackgroundVariationMax";

    /// <summary>
    /// Scratch list shared by every GameNode instance. GameNode_SerializeElements clears it, fills
    /// it with definition names when writing, passes it to the serializer and stores the list that
    /// comes back. Its contents only mean something within that single call.
    /// </summary>
    private static List<StaticString> encounterEntitiesSerializationList = new List<StaticString>();
    /// <summary>
    /// Saved GUID of the influencing system. SetSystemWhichInfluences updates it only for a
    /// non-null system, so clearing the influence leaves the previous GUID in place.
    /// </summary>
    protected GameEntityGUID systemWhichInfluencesGUID;

    /// <summary>
    /// Backing list for DockedEntities. DockEntity adds a fleet only if it is absent, UndockEntity
    /// removes it, Load rebuilds the list from serializeFleetsGuids, and Release clears it.
    /// </summary>
    private readonly List<Fleet> dockedFleets = new List<Fleet>();

    private readonly Dictionary<int, DetectionProbe> detectionProbes = new Dictionary<int, DetectionProbe>();

    private readonly List<EncounterEntityDefinition> encounterEntityDefinitions = new List<EncounterEntityDefinition>();

    private readonly List<Cyrotor.Unity.Simulation.SimulationDescriptor> encounterGlobalEffectDescriptors =
        new List<Cyrotor.Unity.Simulation.SimulationDescriptor>();

    /// <summary>
    /// Distance cache keyed by NodePosition. InitializeDistanceToOtherNodes fills it during Load
    /// and GetDistance reads it.
    /// </summary>
    private readonly Dictionary<NodePosition, float> distanceToOtherNodes = new Dictionary<NodePosition, float>();

    private readonly List<HackingBeacon> hackingBeacons = new List<HackingBeacon>();

    private readonly List<HackingOperationBackdoor> hackingOperationBackdoors = new List<HackingOperationBackdoor>();

    private readonly List<HackingOperation> hackingOperationsPassingThrough = new List<HackingOperation>();

    private readonly List<HackingOperation> hackingOperationsWaitingForOutcome = new List<HackingOperation>();

    private readonly List<HackingOperation> traceOperationsWaitingForOutcome = new List<HackingOperation>();

    private readonly List<HackingProgram> hackingPrograms = new List<HackingProgram>();

    private readonly List<HackingOperationBackdoor> neighbourHackingOperationBackdoors =
        new List<HackingOperationBackdoor>();

    /// <summary>
    /// Ordered newest first, because OnEncounterReported inserts at index 0. The field is not
    /// readonly because deserialization assigns the list returned by the serializer.
    /// </summary>
    private List<PastEncounter> pastEncounters = new List<PastEncounter>();

    private readonly List<NodeEffect> activeNodeEffects = new List<NodeEffect>();

    private readonly List<MinigameObjective> relatedMinigameObjectives = new List<MinigameObjective>();

    
    /// <summary>
    /// Release clears this context and then sets it to null, so
    /// EncounterArenaSelectionPrerequisiteContext returns null after Release.
    /// </summary>
    protected PrerequisiteContext encounterArenaSelectionPrerequisiteContext = new PrerequisiteContext();
    /// <summary>
    /// -1 means no variation has been chosen yet. Load rolls one through
    /// InitEncounterArenaSelectionVariation only while the value is still negative, so a value
    /// restored from a save is kept.
    /// </summary>
    protected int encounterArenaSelectionVariation = -1;

    private readonly List<WreckedMothership> wreckedMotherships = new List<WreckedMothership>();

    /// <summary>
    /// Chosen by the subclass in InitEncounterArenaSelectionVariationMaxRegistryKey. When it is
    /// null, the arena variation falls back to 1.
    /// </summary>
    protected StaticString encounterArenaBackgroundVariationMaxRegistryKey;
    /// <summary>
    /// Created lazily by DockedEntities. AsReadOnly wraps dockedFleets without copying, so this one
    /// cached wrapper reflects every later dock and undock.
    /// </summary>
    private ReadOnlyCollection<Fleet> dockedFleetsReadOnly;

    // Minigame
    private ReadOnlyCollection<MinigameObjective> readOnlyRelatedMinigameObjectives;

    /// <summary>
    /// Each of these three indexes uses -1 for "no empire", which both constructors set. IsGuarded
    /// tests the real guarding index. The displayed index is kept separately; saves below version 6
    /// copy the real index into it.
    /// </summary>
    private int guardingEmpireIndex;
    private int guardingDisplayedEmpireIndex;
    private int empirePlanningEncounterIndex;
    /// <summary>
    /// Obtained in Load, where it is asserted to be alive, and set to null in Release.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
    /// <summary>
    /// Backing field for Citadel, whose setter also keeps CitadelEmpire and IsGuardedByCitadel in
    /// step.
    /// </summary>
    private Citadel citadel;

    /// <summary>
    /// Builds a node from galaxy data. Visibility and Exploration are not created here, so
    /// Initialize must run before anything reads them. Roots gets a fresh SpaceRoots instance.
    /// </summary>
    public GameNode(GameEntityGUID guid, NodePosition nodePosition, UnityEngine.Vector3 galaxyPosition, float orbitRadius,
        NodeVisibilityConditionsDefinition nodeVisibilityConditionsDefinition, Constellation constellation)
    {
        GUID = guid;
        NodePosition = nodePosition;
        GalaxyPosition = (GalaxyPosition)galaxyPosition;
        Links = new List<Link>();
        OrbitRadius = orbitRadius;
        NodeVisibilityConditionsDefinition = nodeVisibilityConditionsDefinition;
        guardingEmpireIndex = -1;
        guardingDisplayedEmpireIndex = -1;
        empirePlanningEncounterIndex = -1;
        Constellation = constellation;
        Roots = new SpaceRoots();
    }

    /// <summary>
    /// Leaves GUID, NodePosition, GalaxyPosition, OrbitRadius and Constellation unset. The
    /// serialize methods later assign every one of them except Constellation.
    /// </summary>
    protected GameNode()
    {
        Links = new List<Link>();
        guardingEmpireIndex = -1;
        guardingDisplayedEmpireIndex = -1;
        empirePlanningEncounterIndex = -1;
        Roots = new SpaceRoots();
    }

    #region Hacking

    /// <summary>
    ///     Hacking opperations waiting for their hacking outcome to be executed.
    /// </summary>
    public List<HackingOperation> HackingOperationsWaitingForOutcome => hackingOperationsWaitingForOutcome;

    /// <summary>
    ///     Trace operations waiting for their outcome to be executed.
    /// </summary>
    public List<HackingOperation> TraceOperationsWaitingForOutcome => traceOperationsWaitingForOutcome;

    /// <summary>
    ///     True when hacking or trace operations are waiting for their outcome.
    /// </summary>
    public bool HasOperationsWaitingForOutcome =>
        hackingOperationsWaitingForOutcome.Count + traceOperationsWaitingForOutcome.Count > 0;

    /// <summary>
    ///     Hack operations passing through this node.
    /// </summary>
    public List<HackingOperation> HackingOperationsPassingThrough => hackingOperationsPassingThrough;

    /// <summary>
    ///     Backdoors created on this node.
    /// </summary>
    public List<HackingOperationBackdoor> HackingOperationBackdoors => hackingOperationBackdoors;

    /// <summary>
    ///     Backdoors created on neighbour nodes. Used to display link effects.
    /// </summary>
    public List<HackingOperationBackdoor> NeighbourHackingOperationBackdoors => neighbourHackingOperationBackdoors;

    /// <summary>
    ///     The list of hacking beacons which were created on this node.
    /// </summary>
    public List<HackingBeacon> HackingBeacons => hackingBeacons;

    /// <summary>
    ///     Current hacking programs in progress on this node.
    /// </summary>
    public List<HackingProgram> HackingPrograms => hackingPrograms;

    /// <summary>
    ///     The list of active detection probes (category and expiration turn) indexed by the corresponding HackingCategory.
    /// </summary>
    public Dictionary<int, DetectionProbe> DetectionProbes => detectionProbes;

    /// <summary>
    ///     Returns the list of backdoor guids to be sent to the remote participants.
    /// </summary>
    public ulong[] GetNeighbourHackingOperationBackdoorGuids()
    {
        // Copies each neighbour backdoor's GUID into a new array in list order; an empty list
        // gives an empty array.
        var guids = new ulong[NeighbourHackingOperationBackdoors.Count];
        for (var i = 0; i < NeighbourHackingOperationBackdoors.Count; i++)
        {
            guids[i] = (ulong)NeighbourHackingOperationBackdoors[i].GUID;
        }

        return guids;
    }

    /// <summary>
    ///     Returns the list of backdoor guids to be sent to the remote participants.
    /// </summary>
    public ulong[] GetHackingOperationBackdoorGuids()
    {
        // Same conversion as the neighbour version, applied to the backdoors created on this node
        // itself.
        var guids = new ulong[HackingOperationBackdoors.Count];
        for (var i = 0; i < HackingOperationBackdoors.Count; i++)
        {
            guids[i] = (ulong)HackingOperationBackdoors[i].GUID;
        }

        return guids;
    }

    public virtual bool CanBeHacked(IHackingOperationStart start, bool isTrace, GameEntityGUID reroutedOperationGUID,
        List<FailureInfo> failureInfos = null)
    {
        // The check compares node positions, so starting on this node is refused whatever empire
        // starts the operation.
        if (start.NodePosition == NodePosition) // Cannot hack self.
        {
            FailureInfo.Add(FailureFlags.HackingOnSelf, failureInfos);
            return false;
        }

        // The scan covers every operation the starting empire currently has. Any non-trace
        // operation that already targets this node refuses the new one with TargetAlreadyHacked.
        var hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);
        var currentOperations = hackingService.GetEmpireHackingOperations(start.Empire);
        for (var i = 0; i < currentOperations.Count; i++)
        {
            HackingOperation op = currentOperations[i];
            // Skips the operation being rerouted, so it can move onto this node without counting
            // as a hack already in place here.
            if (op.GUID == reroutedOperationGUID)
            {
                continue;
            }

            // Trace operations never count as a hack on the target.
            if (op.IsTraceOperation)
            {
                continue;
            }

            if (op.TargetNode == this)
            {
                FailureInfo.Add(FailureFlags.TargetAlreadyHacked, failureInfos);
                return false;
            }
        }

        return true;
    }

    public virtual void AddHackingBeacon(HackingBeacon hackingBeacon)
    {
        // There is no duplicate check; listeners receive the beacon as the element of an Add
        // change.
        HackingBeacons.Add(hackingBeacon);

        HackingBeaconsCollectionChanged?.Invoke(this,
            new CollectionChangeEventArgs(CollectionChangeAction.Add, hackingBeacon));
    }

    public virtual void RemoveHackingBeacon(HackingBeacon hackingBeacon)
    {
        // The Remove event is raised whether or not the beacon was actually in the list, because
        // List.Remove's result is not checked.
        HackingBeacons.Remove(hackingBeacon);

        HackingBeaconsCollectionChanged?.Invoke(this,
            new CollectionChangeEventArgs(CollectionChangeAction.Remove, hackingBeacon));
    }

    public HackingBeacon GetHackingBeacon(Empire empire)
    {
        // Returns the first beacon whose Empire is the same reference as the argument, or null. If
        // an empire has several beacons, only the first is found.
        for (var i = 0; i < hackingBeacons.Count; i++)
        {
            HackingBeacon hackingBeacon = HackingBeacons[i];
            if (hackingBeacon.Empire == empire)
            {
                return hackingBeacon;
            }
        }

        return null;
    }

    public void NotifyHackingOperationOutcomeApplied(Empire empire, HackingOperationOutcomeDefinition outcome,
        bool isTrace)
    {
        // Only notifies listeners; the node's own hacking lists are not touched here.
        OnHackingOperationOutcomeApplied?.Invoke(this,
            new HackingOperationOutcomeAppliedEventArgs(empire, outcome, isTrace));
    }

    /// <summary>
    ///     Notified when a hacking beacon is added or removed from the node.
    /// </summary>
    public event CollectionChangeEventHandler HackingBeaconsCollectionChanged;

    /// <summary>
    ///     Notified after a hacking operation outcome has been successfully applied.
    /// </summary>
    public event EventHandler<HackingOperationOutcomeAppliedEventArgs> OnHackingOperationOutcomeApplied;

    #endregion

    #region IEncounterEntityProvider Members

    public void AddEncounterEntityDefinition(EncounterEntityDefinition encounterEntityDefinition)
    {
        // Null definitions are ignored but duplicates are kept, so one definition can be yielded
        // twice by GetEncounterEntities.
        if (encounterEntityDefinition == null)
        {
            return;
        }

        encounterEntityDefinitions.Add(encounterEntityDefinition);
    }

    public void RemoveEncounterEntityDefinition(EncounterEntityDefinition encounterEntityDefinition)
    {
        // Removes only the first matching occurrence.
        if (encounterEntityDefinition == null)
        {
            return;
        }

        encounterEntityDefinitions.Remove(encounterEntityDefinition);
    }

    public virtual IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        // Walks the list by index instead of using foreach, so changing the list during
        // enumeration does not throw. An item appended mid-iteration is still yielded. Removing an
        // item before the current index shifts the next one down and skips it.
        int i = 0;
        while (i < encounterEntityDefinitions.Count)
        {
            yield return encounterEntityDefinitions[i];
            int nextIndex = i + 1;
            i = nextIndex;
        }
    }

    private void ReleaseEncounterEntityDefinitions()
    {
        // Called from Release.
        encounterEntityDefinitions.Clear();
    }

    #endregion

    #region IEncounterGlobalEffectProvider Members

    /// <summary>
    /// Explicit interface member, so it is visible only through an IDescriptorEffectProvider
    /// reference.
    /// </summary>
    StaticString IDescriptorEffectProvider.DefaultClass => "EncounterGroup";

    public void AddEncounterGlobalEffectDescriptor(Cyrotor.Unity.Simulation.SimulationDescriptor encounterGlobalEffectDescriptor)
    {
        // Null descriptors are ignored and duplicates are kept.
        if (encounterGlobalEffectDescriptor == null)
        {
            return;
        }

        encounterGlobalEffectDescriptors.Add(encounterGlobalEffectDescriptor);
    }

    public void RemoveEncounterGlobalEffectDescriptor(Cyrotor.Unity.Simulation.SimulationDescriptor encounterGlobalEffectDescriptor)
    {
        // Removes only the first matching occurrence.
        if (encounterGlobalEffectDescriptor == null)
        {
            return;
        }

        encounterGlobalEffectDescriptors.Remove(encounterGlobalEffectDescriptor);
    }

    IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
    {
        // Forwards to the virtual GetEncounterGlobalEffectDescriptors, so a subclass override also
        // changes what this interface exposes.
        foreach (Cyrotor.Unity.Simulation.SimulationDescriptor descriptor in GetEncounterGlobalEffectDescriptors())
        {
            yield return descriptor;
        }
    }

    public virtual IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        // Same index-based walk as GetEncounterEntities, so it tolerates changes to the list
        // during enumeration.
        int i = 0;
        while (i < encounterGlobalEffectDescriptors.Count)
        {
            yield return encounterGlobalEffectDescriptors[i];
            int nextIndex = i + 1;
            i = nextIndex;
        }
    }

    private void ReleaseEncounterGlobalEffectDescriptors()
    {
        encounterGlobalEffectDescriptors.Clear();
    }

    #endregion

    #region IEntityActionContextProvider_DockedEntities and IEntityActionContextProvider_OrbitEntities Members

    public event CollectionChangeEventHandler OnOrbitEntitiesCollectionChanged;

    public event CollectionChangeEventHandler OnDockedEntitiesCollectionChanged;

    public virtual IEnumerable<IGameEntity> GetOrbitEntities()
    {
        // Because this is an iterator, the repository lookup runs on the first MoveNext and not
        // when the method is called. A null result from GetValues yields nothing.
        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(NodePosition);
        if (colonizedStarSystems != null)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
            {
                yield return colonizedStarSystem;
            }
        }
    }

    public IEnumerable<IGameEntity> GetDockedEntities()
    {
        // Indexes the cached read-only wrapper, which views dockedFleets live. Docking or
        // undocking during enumeration therefore does not throw.
        int i = 0;
        while (i < DockedEntities.Count)
        {
            yield return DockedEntities[i];
            int nextIndex = i + 1;
            i = nextIndex;
        }
    }

    public void NotifyDockedEntitiesCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        // DockEntity and UndockEntity raise this event; callers that change docking some other way
        // can raise it themselves.
        if (OnDockedEntitiesCollectionChanged != null)
        {
            OnDockedEntitiesCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    public void NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (OnOrbitEntitiesCollectionChanged != null)
        {
            OnOrbitEntitiesCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    #endregion

    #region ISerializable Members

    public virtual void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer,
        Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        // Subclasses that override this can call GameNode_SerializeAttributes to keep the base
        // fields.
        GameNode_SerializeAttributes(serializer, versionProvider);
    }

    public virtual void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer,
        Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        GameNode_SerializeElements(serializer, versionProvider);
    }

    #endregion

    protected void GameNode_SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        // One code path serves both directions: each call receives the current value, and its
        // return value is assigned back, which is the stored value when reading.
        GUID = serializer.SerializeAttribute("GUID", GUID);
        // The node index is stored as a short, so it must be 32767 or less to round-trip.
        short nodeIndex = (short)NodePosition.NodeIndex;
        nodeIndex = serializer.SerializeAttribute("NodeIndex", nodeIndex);
        NodePosition = new NodePosition(nodeIndex);
        OrbitRadius = serializer.SerializeAttribute("OrbitRadius", OrbitRadius);
        encounterArenaSelectionVariation = serializer.SerializeAttribute("EncounterArenaSelectionVariation",
            encounterArenaSelectionVariation);
        systemWhichInfluencesGUID = serializer.SerializeAttribute("SystemWhichInfluencesGUID", systemWhichInfluencesGUID);
        IgnoreForGalaxyDiscovery = serializer.SerializeAttribute("IgnoreForGalaxyDiscovery", IgnoreForGalaxyDiscovery);
        // For version 4 and below, the roots' attributes sit inline with the node's attributes.
        // Later versions store Roots as its own element in GameNode_SerializeElements.
        var version = versionProvider.GetVersionNumber();
        if (version <= 4)
        {
            // serialize roots
            Roots.SerializeAttributes(serializer, versionProvider);
        }
    }

    protected void GameNode_SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        GalaxyPosition = serializer.SerializeElement("Position", GalaxyPosition);
        Exploration = serializer.SerializeElement("Exploration", Exploration);
        Visibility = serializer.SerializeElement("Visibility", Visibility);
        // Docked fleets are stored as GUIDs. When reading, dockedFleets is still empty, so the
        // serializer's result stays in serializeFleetsGuids until Load resolves it to Fleet
        // objects.
        serializeFleetsGuids = dockedFleets.ConvertAll(delegate (Fleet match) { return match.GUID; });
        serializeFleetsGuids = serializer.SerializeElement("DockedFleets", serializeFleetsGuids);
        // Stored as a database reference and resolved against the EncounterArenaDefinition
        // database when reading.
        EncounterArenaDefinition = (EncounterArenaDefinition)serializer.SerializeElement("EncounterArenaReference",
            new Cyrotor.Serialization.DatabaseElementSerializer<EncounterArenaDefinition>(
                EncounterArenaDefinition,
                Databases.GetDatabase<EncounterArenaDefinition>(false)));
        // When writing, the shared scratch list receives each definition's Name. When reading, it
        // goes in empty and the serializer returns the stored names.
        encounterEntitiesSerializationList.Clear();
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Write)
        {
            for (int i = 0; i < encounterEntityDefinitions.Count; i++)
            {
                encounterEntitiesSerializationList.Add(encounterEntityDefinitions[i].Name);
            }
        }

        encounterEntitiesSerializationList =
            serializer.SerializeElement("EncounterEntities", encounterEntitiesSerializationList,
                "EncounterEntity");
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
        {
            // Names are looked up in the database. A name the database lacks, or a null database,
            // drops that entry silently, so the rebuilt list can be shorter than the saved one.
            IDatabase<EncounterEntityDefinition> database =
                Databases.GetDatabase<EncounterEntityDefinition>(false);
            EncounterEntityDefinition encounterEntityDefinition = null;
            encounterEntityDefinitions.Clear();
            for (int j = 0; j < encounterEntitiesSerializationList.Count; j++)
            {
                if (database != null &&
                    database.TryGetValue(encounterEntitiesSerializationList[j],
                        out encounterEntityDefinition))
                {
                    encounterEntityDefinitions.Add(encounterEntityDefinition);
                }
            }
        }

        pastEncounters = serializer.SerializeElement("PastEncounters", pastEncounters);
        // The checks are nested, so each element is read only from saves at or above its version.
        // For example, a version 5 save reads DiscoveryStatuses, WreckedMotherships, the guard
        // index and the blockade power, but not GuardingDisplayedEmpireIndex, which is then copied
        // from GuardingEmpireIndex.
        uint saveVersion = versionProvider.GetVersionNumber();
        if (saveVersion >= 1u)
        {
            DiscoveryStatuses = serializer.SerializeElement("DiscoveryStatuses", DiscoveryStatuses, "Status");
            if (saveVersion >= 2u)
            {
                // The result is not assigned back, since wreckedMotherships is readonly.
                serializer.SerializeElement("WreckedMotherships", wreckedMotherships);
                if (saveVersion >= 4u)
                {
                    guardingEmpireIndex = serializer.SerializeElement("GuardingEmpireIndex", guardingEmpireIndex);
                    GuardingEmpireFleetBlockadePower = serializer.SerializeElement("GuardingEmpireFleetBlockadePower",
                        GuardingEmpireFleetBlockadePower);
                    if (saveVersion >= 6u)
                    {
                        guardingDisplayedEmpireIndex = serializer.SerializeElement("GuardingDisplayedEmpireIndex",
                            guardingDisplayedEmpireIndex);
                    }
                    else
                    {
                        guardingDisplayedEmpireIndex = guardingEmpireIndex;
                    }
                }
            }
        }
        else
        {
            // Version 0 data has no statuses. Null here makes Load call InitDiscoveryStatuses,
            // which gives one false entry per empire.
            DiscoveryStatuses = null;
        }

        // Virtual hook, so subclasses can store their visibility conditions differently.
        SerializeVisibilityCondition(serializer, versionProvider);

        // Up to version 4 the roots are read as inline elements; later versions read a single
        // "Roots" element into the existing Roots instance.
        if (saveVersion <= 4)
        {
            // serialize roots
            Roots.SerializeElements(serializer, versionProvider);
        }
        else
        {
            serializer.SerializeElement("Roots", Roots);
        }
    }

    protected virtual void SerializeVisibilityCondition(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        // Nothing is read below version 3, so the definition keeps whatever value it already had;
        // it is null after the protected constructor.
        uint saveVersion = versionProvider.GetVersionNumber();
        if (saveVersion >= 3u)
        {
            // When writing, the flag records whether a definition exists. When reading, the stored
            // flag decides whether a database reference follows.
            bool hasVisibilityConditions = serializer.SerializeElement("HasVisibilityConditions",
                NodeVisibilityConditionsDefinition != null);
            if (hasVisibilityConditions)
            {
                var element = new Cyrotor.Serialization.DatabaseElementSerializer<NodeVisibilityConditionsDefinition>(
                    NodeVisibilityConditionsDefinition,
                    Databases.GetDatabase<NodeVisibilityConditionsDefinition>(false));
                element = serializer.SerializeElement("Definition", element);
                NodeVisibilityConditionsDefinition = element.Element;
            }
        }
    }

    public event EventHandler RelatedMinigameUpdated;

    public ReadOnlyCollection<MinigameObjective> RelatedMinigameObjectives
    {
        get
        {
            // Created once; the wrapper views relatedMinigameObjectives live.
            if (readOnlyRelatedMinigameObjectives == null)
            {
                readOnlyRelatedMinigameObjectives = relatedMinigameObjectives.AsReadOnly();
            }

            return readOnlyRelatedMinigameObjectives;
        }
    }

    public bool ContainsMinigameObjectiveType<T>() where T : MinigameObjective
    {
        // Uses an "is" test, so objectives of types derived from T also match.
        for (int i = 0; i < relatedMinigameObjectives.Count; i++)
        {
            if (relatedMinigameObjectives[i] is T)
            {
                return true;
            }
        }

        return false;
    }

    public void AddRelatedMinigameObjective(MinigameObjective objective)
    {
        // There is no null or duplicate check, and no event is raised;
        // NotifyRelatedMinigameUpdated does that separately.
        relatedMinigameObjectives.Add(objective);
    }

    public void RemoveRelatedMinigameObjective(MinigameObjective objective)
    {
        relatedMinigameObjectives.Remove(objective);
    }

    public void NotifyRelatedMinigameUpdated()
    {
        if (RelatedMinigameUpdated != null)
        {
            RelatedMinigameUpdated(this, new EventArgs());
        }
    }

    /// <summary>
    /// Set only by the constructors. Serialization and Load work on this same instance.
    /// </summary>
    public SpaceRoots Roots { get; private set; }

    /// <summary>
    /// Rooted means the roots have an owner; RootingValue and IsBeingRooted come straight from
    /// Roots.
    /// </summary>
    public bool IsRooted => Roots.Owner != null;

    public float RootingValue => Roots.RootingValue;

    public bool IsBeingRooted => Roots.IsBeingRooted;

    /// <summary>
    /// True when the roots have an owner and an attached colonized system, and that system's empire
    /// is not a friend of the roots' owner.
    /// </summary>
    public bool IsBeingUnrooted => Roots.Owner != null &&
                                   Roots.ColonizedStarSystem != null &&
                                   !Roots.IsRootFriendWith(Roots.ColonizedStarSystem.Empire);

    /// <summary>
    /// Returns -1 when there is no owner, matching the node's other empire-index sentinels.
    /// </summary>
    public int RootsOwnerIndex
    {
        get
        {
            if (Roots != null && Roots.Owner != null)
            {
                return Roots.Owner.Index;
            }

            return -1;
        }
    }

    public float GetDistance(GameNode other)
    {
        // Returns 0 for null or for this node itself.
        if (other == null || other == this)
        {
            return 0.0f;
        }

        float distance;
        // If the other node was not in the galaxy when Load ran, an error is logged and 0 is
        // returned, because TryGetValue leaves the out value at its default.
        if (!distanceToOtherNodes.TryGetValue(other.NodePosition, out distance))
        {
            Game.LogError("{0} hasn't calculated distance to {1}", this, other);
        }

        return distance;
    }

    private void InitializeDistanceToOtherNodes(Galaxy galaxy)
    {
        // Covers every node of the galaxy, this one included. A later node sharing a NodePosition
        // would overwrite an earlier entry.
        for (int i = 0; i < galaxy.GameNodes.Length; i++)
        {
            GameNode gameNode = galaxy.GameNodes[i];
            distanceToOtherNodes[gameNode.NodePosition] = Cyrotor.Unity.Framework.GalaxyPosition.Distance(GalaxyPosition, gameNode.GalaxyPosition);
        }
    }

    public event EventHandler<CollectionChangeEventArgs> WreckedMothershipsCollectionChanged;

    /// <summary>
    /// Tells only whether any wreck is present; it builds no wrapper.
    /// </summary>
    public bool HasWreckedMotherships => wreckedMotherships.Count > 0;

    /// <summary>
    /// AsReadOnly builds a new wrapper on every access, unlike the cached wrappers for docked
    /// fleets and minigame objectives.
    /// </summary>
    public ReadOnlyCollection<WreckedMothership> WreckedMotherships => wreckedMotherships.AsReadOnly();

    /// <summary>
    ///     Adds a wrecked mothership to the game node. Registers it to the gameEntityService.
    /// </summary>
    /// <param name="wreckedMothership"></param>
    public void AddWreckedMothership(WreckedMothership wreckedMothership)
    {
        // The wreck is registered in the entity repository before it is listed, and then the Add
        // event is raised. Load registers wrecks restored from a save in the same way.
        IGameEntityRepositoryService gameEntityRepositoryService =
            Services.GetService<IGameEntityRepositoryService>();
        gameEntityRepositoryService.Register(wreckedMothership);
        wreckedMotherships.Add(wreckedMothership);
        OnWreckedMothershipsCollectionChanged(wreckedMothership, CollectionChangeAction.Add);
    }

    public void RemoveWreckedMothership(WreckedMothership wreckedMothership)
    {
        IGameEntityRepositoryService gameEntityRepositoryService =
            Services.GetService<IGameEntityRepositoryService>();
        // Unregisters even if the wreck is not in the list, and raises Remove either way.
        gameEntityRepositoryService.Unregister(wreckedMothership);
        wreckedMotherships.Remove(wreckedMothership);
        OnWreckedMothershipsCollectionChanged(wreckedMothership, CollectionChangeAction.Remove);
    }

    /// <summary>
    ///     GetWreckedMothership.
    /// </summary>
    /// <param name="mothership"></param>
    /// <returns>null if wrecked mothership not found.</returns>
    public WreckedMothership GetWreckedMothership(Mothership mothership)
    {
        // Dereferences mothership directly, so a null argument throws NullReferenceException.
        return GetWreckedMothership(mothership.GUID);
    }

    public WreckedMothership GetWreckedMothership(GameEntityGUID mothershipGuid)
    {
        // Compares the GUID of each wreck's Mothership. The first match wins, and null is returned
        // when nothing matches.
        for (int i = 0; i < wreckedMotherships.Count; i++)
        {
            if (wreckedMotherships[i].Mothership.GUID == mothershipGuid)
            {
                return wreckedMotherships[i];
            }
        }

        return null;
    }

    private void OnWreckedMothershipsCollectionChanged(WreckedMothership wreckedMothership, CollectionChangeAction action)
    {
        if (WreckedMothershipsCollectionChanged != null)
        {
            WreckedMothershipsCollectionChanged(this,
                new CollectionChangeEventArgs(action, wreckedMothership));
        }
    }

    ~GameNode()
    {
    }


    /// <summary>
    ///     Event fired when the state of the fleet portals has been altered by the server.
    /// </summary>
    public event EventHandler FleetPortalsModified;

    /// <summary>
    ///     Event fired when the list of docked fleets has been altered by the server.
    /// </summary>
    public event EventHandler DockedFleetsModified;

    /// <summary>
    ///     Event fired when the SystemWhichInfluences has been changed.
    /// </summary>
    public event EventHandler<SystemWhichInfluencesChangeEventArgs> SystemWhichInfluencesChanged;

    /// <summary>
    ///     Event fired when encounter is finalized on this
    /// </summary>
    public event EventHandler<EventArgs> EncounterFinalized;

    /// <summary>
    ///     Event fired after trading routes income refresh occurred for this node
    /// </summary>
    public event EventHandler<EventArgs> TradingRoutesIncomeRefreshed;

    /// <summary>
    ///     Event called when a new past encounter is added to PastEncounters.
    /// </summary>
    public event OnPastEncounterAddedDelegate OnPastEncounterAdded;

    /// <summary>
    ///     Event fired when the GuardingDisplayedEmpireIndex has been changed.
    /// </summary>
    public event EventHandler GuardingDisplayedEmpireChanged;

    /// <summary>
    ///     Event fired when EmpirePlanningEncounterIndex has been changed.
    /// </summary>
    public event EventHandler EmpirePlanningEncounterChanged;

    /// <summary>
    ///     Event fired when the node time bubble status change.
    /// </summary>
    public event EventHandler TimeBubbleChanged;

    /// <summary>
    ///     Event fired when a fleet is intercepted, i.e the fleet was already scheduled to follow a route and a new
    ///     move/route order has been issued by the game controller.
    /// </summary>
    public event EventHandler<FleetInterceptedEventArgs> FleetIntercepted;

    /// <summary>
    ///     Event fired when the hacking data has been changed.
    /// </summary>
    public event EventHandler HackingChanged;

    /// <summary>
    ///     Event fired when the active detection probes have been changed.
    /// </summary>
    public event EventHandler DetectionProbeChanged;

    /// <summary>
    ///     This property can be used for sorting purpose or any other entity management code purpose.
    /// </summary>
    public int GalaxyGeneratorId { get; set; }

    // The localized name is cached to avoid resolving it through the localization manager on every call.
    private StaticString lastNameUsedForLocalization = StaticString.Empty;
    private string localizedName = string.Empty;

    /// <summary>
    ///     Gets the localized name of this node (this property is cached).
    /// </summary>
    public string LocalizedName
    {
        get
        {
            // The cache is keyed on Name alone: a rename makes the next read call Gui.Localize
            // again, and otherwise the stored text is returned.
            if (lastNameUsedForLocalization != Name)
            {
                localizedName = Gui.Localize(Name);
                lastNameUsedForLocalization = Name;
            }

            return localizedName;
        }
    }

    /// <summary>
    /// Initialize makes quest nodes invisible to every empire and sets them to be ignored for
    /// galaxy discovery.
    /// </summary>
    public virtual bool IsQuestNode => false;

    /// <summary>
    ///     Gets a read-only list containing the identifiers of all the docked fleets.
    /// </summary>
    public ReadOnlyCollection<Fleet> DockedEntities
    {
        get
        {
            // Created once; the wrapper views dockedFleets live, so callers always see the current
            // docks.
            if (dockedFleetsReadOnly == null)
            {
                dockedFleetsReadOnly = dockedFleets.AsReadOnly();
            }

            return dockedFleetsReadOnly;
        }
    }

    /// <summary>
    /// Created in Initialize or restored by serialization. Load subscribes
    /// Exploration_OnStateChanged to it and Release unsubscribes.
    /// </summary>
    public EntityExploration Exploration { get; set; }

    public bool RefillMovementPoints { get; set; }

    public RollbackTimeBubble RollbackTimeBubble { get; set; }

    /// <summary>
    ///     Used in SpaceFightAmbianceWrapper.
    /// </summary>
    public bool[] DiscoveryStatuses { get; protected set; }

    /// <summary>
    ///     EmpireIndex of empires that have a portal on this node.
    /// </summary>
    public List<int> FleetPortalEmpireIndexes { get; private set; }

    public GameEntityGUID GUID { get; private set; }

    public GalaxyPosition GalaxyPosition { get; private set; }

    public InfluenceState Influence
    {
        // Derived from SystemWhichInfluences on every read; it is not stored.
        get { return SystemWhichInfluences != null ? InfluenceState.Influenced : InfluenceState.None; }
    }

    /// <summary>
    /// Load rebuilds this list from galaxy.Links, keeping every link with this node at either end.
    /// </summary>
    public List<Link> Links { get; private set; }

    public NodePosition NodePosition { get; private set; }

    public float OrbitRadius { get; private set; }

    public ColonizedStarSystem SystemWhichInfluences { get; private set; }

    public EntityVisibility Visibility { get; set; }

    /// <summary>
    /// Constant; this node always takes part in visibility.
    /// </summary>
    public bool VisibilityActive => true;

    public bool VisibilityDirty { get; set; }

    /// <summary>
    /// Fixed radius of 2. NotifyDiscovery adds it to a fleet's vision range.
    /// </summary>
    public float VisibilityRadius => 2f;

    /// <summary>
    /// Constant 0.
    /// </summary>
    public float AntiVisionStrength => 0f;

    public PrerequisiteContext EncounterArenaSelectionPrerequisiteContext => encounterArenaSelectionPrerequisiteContext;

    public EncounterArenaDefinition EncounterArenaDefinition { get; set; }

    /// <summary>
    /// Builds a new read-only wrapper on each access.
    /// </summary>
    public ReadOnlyCollection<PastEncounter> PastEncounters => pastEncounters.AsReadOnly();

    /// <summary>
    /// May be null, in which case RefreshVisibility does nothing and Initialize does not start the
    /// node invisible unless it is a quest node.
    /// </summary>
    public NodeVisibilityConditionsDefinition NodeVisibilityConditionsDefinition { get; protected set; }

    public Constellation Constellation { get; set; }

    /// <summary>
    /// Tests the real guarding index, not the displayed one.
    /// </summary>
    public bool IsGuarded => -1 != GuardingEmpireIndex;

    public bool IsLocked { get; set; }

    public bool IsInEncounter { get; set; }

    public bool IgnoreForGalaxyDiscovery { get; protected set; }

    public int GuardingEmpireIndex
    {
        get { return guardingEmpireIndex; }
        set
        {
            // Unlike GuardingDisplayedEmpireIndex, this setter raises no event.
            if (value != guardingEmpireIndex)
            {
                guardingEmpireIndex = value;
            }
        }
    }

    public int GuardingDisplayedEmpireIndex
    {
        get { return guardingDisplayedEmpireIndex; }
        set
        {
            // The event fires only on an actual change; assigning the current value is silent.
            if (value != guardingDisplayedEmpireIndex)
            {
                guardingDisplayedEmpireIndex = value;
                if (GuardingDisplayedEmpireChanged != null)
                {
                    GuardingDisplayedEmpireChanged(this, new EventArgs());
                }
            }
        }
    }

    public Citadel Citadel
    {
        get { return citadel; }
        set
        {
            // CitadelEmpire is captured from the citadel's colonized system when the citadel is
            // assigned, and a citadel without a system throws here. Null clears both derived
            // properties.
            citadel = value;
            if (value == null)
            {
                CitadelEmpire = null;
                IsGuardedByCitadel = false;
            }
            else
            {
                CitadelEmpire = value.ColonizedStarSystem.Empire;
                IsGuardedByCitadel = true;
            }
        }
    }

    public bool IsGuardedByCitadel { get; private set; }

    public Empire CitadelEmpire { get; private set; }

    public float GuardingEmpireFleetBlockadePower { get; set; }

    public int EmpirePlanningEncounterIndex
    {
        get { return empirePlanningEncounterIndex; }
        set
        {
            // The event fires only on an actual change.
            if (value != empirePlanningEncounterIndex)
            {
                empirePlanningEncounterIndex = value;

                if (EmpirePlanningEncounterChanged != null)
                {
                    EmpirePlanningEncounterChanged(this, new EventArgs());
                }
            }
        }
    }

    /// <summary>
    ///     Fills the list with fleets that can defend the node during the battle.
    /// </summary>
    /// <param name="mainFleet"></param>
    /// <param name="fleets"></param>
    public void FillDefenderFleets(Fleet mainFleet, List<Fleet> fleets)
    {
        // When the main fleet's displayed empire is not a major empire, that fleet alone defends
        // and no filtering runs. Otherwise docked fleets of the main fleet's real empire are
        // gathered and trimmed by FilterDefenderFleets against the empire's maximum command
        // points. The caller's list is appended to, not cleared.
        if (mainFleet.DisplayedEmpire is MajorEmpire == false)
        {
            fleets.Add(mainFleet);
            return;
        }

        for (int i = 0; i < dockedFleets.Count; i++)
        {
            Fleet dockedFleet = dockedFleets[i];
            // Destroyed, colonizing and non-combat fleets never defend.
            if (dockedFleet.IsDestroyed)
            {
                continue;
            }

            if (dockedFleet.IsColonizing)
            {
                continue;
            }

            if (!dockedFleet.CanTakePartInBattle)
            {
                continue;
            }

            // A fleet attached to a system is left out while hacking or trace operations here are
            // still waiting for their outcome.
            if (dockedFleet.IsAttachedToSystem && HasOperationsWaitingForOutcome)
            {
                continue;
            }

            // Empires are compared by index, so the main fleet itself is included only if it is
            // docked here and passes every check.
            if (dockedFleet.Empire.Index != mainFleet.Empire.Index)
            {
                continue;
            }

            fleets.Add(dockedFleets[i]);
        }

        DepartmentOfDefense.FilterDefenderFleets(mainFleet, fleets,
            mainFleet.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));
    }

    public void FillDefenderFleets(Empire empire, List<Fleet> fleets)
    {
        // Same filters as the other overload minus the hacking-operation check, selected by
        // empire. FilterDefenderFleets is given no main fleet. The list is appended to, not
        // cleared.
        for (int i = 0; i < dockedFleets.Count; i++)
        {
            Fleet dockedFleet = dockedFleets[i];
            if (dockedFleet.IsDestroyed)
            {
                continue;
            }

            if (!dockedFleet.CanTakePartInBattle)
            {
                continue;
            }

            if (dockedFleet.IsColonizing)
            {
                continue;
            }

            if (dockedFleet.Empire.Index != empire.Index)
            {
                continue;
            }

            fleets.Add(dockedFleets[i]);
        }

        DepartmentOfDefense.FilterDefenderFleets(null, fleets,
            empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));
    }

    /// <summary>
    ///     Gets the link, if any, between this node and the specified other node.
    /// </summary>
    public Link GetLink(GameNode otherNode)
    {
        // Returns null for null or for this node; otherwise returns the first link in Links with
        // otherNode at either end.
        if (otherNode == null || otherNode == this)
        {
            return null;
        }

        for (int i = 0; i < Links.Count; i++)
        {
            Link link = Links[i];
            if (link.ExtremityNode2 == otherNode || link.ExtremityNode1 == otherNode)
            {
                return link;
            }
        }

        return null;
    }

    /// <summary>
    ///     Gets the list of neighbour nodes.
    /// </summary>
    public IEnumerable<GameNode> GetNeighbours(bool empireHasWormholeTechnology, int empireIndex)
    {
        // Lazy. Wormhole links are skipped for empires without the technology. For each remaining
        // link the far end is yielded unless it is invisible to empireIndex. The far end is found
        // assuming this node is one end, as Load builds Links.
        for (int linkIndex = 0; linkIndex < Links.Count; linkIndex++)
        {
            Link link = Links[linkIndex];
            if (link is WormholeLink && !empireHasWormholeTechnology)
            {
                continue;
            }

            if (link.ExtremityNode1 == this)
            {
                if (!link.ExtremityNode2.Visibility.IsInvisible(empireIndex))
                {
                    yield return link.ExtremityNode2;
                }
            }
            else if (!link.ExtremityNode1.Visibility.IsInvisible(empireIndex))
            {
                yield return link.ExtremityNode1;
            }
        }
    }

    public void FillNeighbours(bool empireHasWormholeTechnology, int empireIndex, ref List<GameNode> gameNodes)
    {
        // Same rules as GetNeighbours, applied eagerly; the nodes are appended to gameNodes
        // without clearing it.
        for (int i = 0; i < Links.Count; i++)
        {
            Link link = Links[i];
            if (link is WormholeLink && !empireHasWormholeTechnology)
            {
                continue;
            }

            if (link.ExtremityNode1 == this)
            {
                if (!link.ExtremityNode2.Visibility.IsInvisible(empireIndex))
                {
                    gameNodes.Add(link.ExtremityNode2);
                }
            }
            else if (!link.ExtremityNode1.Visibility.IsInvisible(empireIndex))
            {
                gameNodes.Add(link.ExtremityNode1);
            }
        }
    }

    /// <summary>
    ///     Gets the list of neighbour nodes.
    /// </summary>
    public IEnumerable<GameNode> GetNeighbours(Empire empire)
    {
        // Uses the empire's own wormhole flag and index.
        return GetNeighbours(empire.HasWormholeTechnology, empire.Index);
    }

    public void FillNeighbours(Empire empire, ref List<GameNode> gameNodes)
    {
        FillNeighbours(empire.HasWormholeTechnology, empire.Index, ref gameNodes);
    }

    /// <summary>
    ///     Determines if the specified node position is this node or one of its neighbors.
    /// </summary>
    public bool IsNear(NodePosition nodePosition, bool empireHasWormholeTechnology)
    {
        // Unlike GetNeighbours, visibility is ignored: any allowed link with the position at
        // either end counts. The near end is this node, which the first check has already handled.
        if (nodePosition == NodePosition)
        {
            return true;
        }

        for (int i = 0; i < Links.Count; i++)
        {
            Link link = Links[i];
            if (link is WormholeLink && !empireHasWormholeTechnology)
            {
                continue;
            }

            if (link.ExtremityNode1.NodePosition == nodePosition)
            {
                return true;
            }

            if (link.ExtremityNode2.NodePosition == nodePosition)
            {
                return true;
            }
        }

        return false;
    }

    public virtual bool CanEntityBeDocked(Fleet entity)
    {
        // The base node accepts every fleet.
        return true;
    }

    public virtual void DockEntity(Fleet entity, bool fireEvents = true)
    {
        // Docking a fleet that is already docked adds no duplicate and raises no collection event.
        // OnFleetDocked still runs, so exploration is refreshed and, with fireEvents, the docked
        // events are sent again.
        if (!dockedFleets.Contains(entity))
        {
            dockedFleets.Add(entity);
            NotifyDockedEntitiesCollectionChanged(CollectionChangeAction.Add, entity);
        }

        OnFleetDocked(entity, fireEvents);
    }

    /// <summary>
    ///     Gets any docked fleet of the specified empire.
    /// </summary>
    public virtual Fleet GetAnyDockedEntityOfEmpire(Empire empire)
    {
        // Returns the first docked fleet of the empire, in docking order, or null.
        for (int i = 0; i < DockedEntities.Count; i++)
        {
            Fleet fleet = DockedEntities[i];
            if (fleet.Empire == empire)
            {
                return fleet;
            }
        }

        return null;
    }

    public Fleet GetMothershipFleet(Empire empire)
    {
        // Among this empire's docked fleets holding a mothership, prefers the first one attached
        // to a system. Failing that, the last such fleet found is returned, or null when there is
        // none.
        Fleet mothershipFleet = null;
        for (int i = 0; i < DockedEntities.Count; i++)
        {
            Fleet fleet = DockedEntities[i];
            if (fleet.Empire != empire)
            {
                continue;
            }

            if (!Mothership.FleetContainsMothership(fleet))
            {
                continue;
            }

            mothershipFleet = fleet;
            if (mothershipFleet.IsAttachedToSystem)
            {
                break;
            }
        }

        return mothershipFleet;
    }

    public void RefreshVisibility(Game game)
    {
        NodeVisibilityConditionsDefinition nodeVisibilityConditionsDefinition = NodeVisibilityConditionsDefinition;
        // Nodes without visibility conditions keep their visibility as it is.
        if (nodeVisibilityConditionsDefinition == null)
        {
            return;
        }

        // Empire i in game.Empires maps to visibility slot i. A failed prerequisite check makes
        // the node invisible to that empire and a passed one makes it visible. Either way the node
        // is marked dirty.
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire = game.Empires[i];
            bool meetsVisibilityConditions = PrerequisiteHelper.CheckPrerequisites(empire.SimulationObject,
                (IPrerequisiteProvider)nodeVisibilityConditionsDefinition);
            Visibility.SetInvisible(i, !meetsVisibilityConditions);
            VisibilityDirty = true;
        }
    }

    public virtual void Initialize(Galaxy galaxy)
    {
        if (galaxy == null)
        {
            // Throws before any state is touched.
            throw new ArgumentNullException("galaxy");
        }

        Visibility = new EntityVisibility(galaxy.EmpireCount);

        // Every empire starts at Revealed exploration. Visibility, set up just before, is what
        // restricts nodes that start invisible.
        Exploration = new EntityExploration(galaxy.EmpireCount, EntityExploration.State.Revealed);

        // Nodes whose conditions say StartInvisible, and every quest node, begin invisible to all
        // empires.
        if ((NodeVisibilityConditionsDefinition != null && NodeVisibilityConditionsDefinition.StartInvisible) ||
            IsQuestNode)
        {
            for (int i = 0; i < galaxy.EmpireCount; i++)
            {
                Visibility.SetInvisible(i, true);
            }
        }

        IgnoreForGalaxyDiscovery = (NodeVisibilityConditionsDefinition != null &&
                                    NodeVisibilityConditionsDefinition.IgnoreForGalaxyDiscovery) || IsQuestNode;
    }

    /// <summary>
    /// Rebuilds runtime state after construction or deserialization, in this order: the distance
    /// cache, the player-controller reference, the exploration subscription, docked fleets,
    /// exploration and visibility loading, links, the visibility subscription, arena data,
    /// discovery statuses, wrecks and roots. Exploration and Visibility must already exist.
    /// </summary>
    public virtual void Load(Galaxy galaxy)
    {
        if (galaxy == null)
        {
            throw new ArgumentNullException("galaxy");
        }

        // galaxy.GameNodes must be complete here, since distances to every node are cached now.
        InitializeDistanceToOtherNodes(galaxy);

        this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);

        Exploration.OnStateChanged += Exploration_OnStateChanged;
        // Saved GUIDs that no longer resolve, or that resolve to something other than a Fleet, are
        // logged and skipped. A fleet whose position disagrees with this node is moved here and
        // its movement cleared, so docking and fleet positions agree.
        if (serializeFleetsGuids != null)
        {
            IGameEntityRepositoryService gameEntityRepository =
                Services.GetService<IGameEntityRepositoryService>();
            for (int i = 0; i < serializeFleetsGuids.Count; i++)
            {
                GameEntityGUID gameEntityGUID = serializeFleetsGuids[i];
                IGameEntity gameEntity;
                if (!gameEntityRepository.TryGetValue(gameEntityGUID, out gameEntity))
                {
                    Game.LogWarning("Can't retrieve game entity #{0}.", gameEntityGUID);
                }
                else
                {
                    var fleet = gameEntity as Fleet;
                    if (fleet == null)
                    {
                        Game.LogWarning("Game entity #{0} must be a Fleet.", gameEntityGUID);
                    }
                    else
                    {
                        if (fleet.NodePosition != NodePosition)
                        {
                            Game.LogError("Fleet {0} is not properly docked to node {1}. Fixing.", fleet, this);
                            fleet.Position.NodePosition = NodePosition;
                            fleet.Position.UnsetMovement();
                        }

                        dockedFleets.Add(fleet);
                    }
                }
            }
        }

        Exploration.Load(this);
        Visibility.Load(this);
        Game.AssertNotNull(Links);
        // Clearing first lets a repeated Load rebuild the list without duplicate links.
        Links.Clear();
        Game.AssertNotNull(galaxy.Links);
        for (int linkIndex = 0; linkIndex < galaxy.Links.Count; ++linkIndex)
        {
            Link link = galaxy.Links[linkIndex];
            Game.AssertNotNull(link);
            Game.AssertNotNull(link.ExtremityNode1);
            Game.AssertNotNull(link.ExtremityNode2);
            if (link.ExtremityNode1.NodePosition == NodePosition ||
                link.ExtremityNode2.NodePosition == NodePosition)
            {
                Links.Add(link);
            }
        }

        // Marked dirty and subscribed, so layer changes from now on drive exploration states.
        VisibilityDirty = true;
        Visibility.OnLayerChanged += GalaxyNodeVisibility_OnLayerChanged;

        // For backward compatibility
        if (encounterArenaSelectionVariation < 0)
        {
            // Runs only when no variation was restored, so a saved value survives.
            InitEncounterArenaSelectionVariation();
        }

        // The subclass rebuilds the prerequisite context on every Load.
        InitEncounterArenaSelectionPrerequisiteContext();
        // Fills statuses only when serialization produced none.
        if (DiscoveryStatuses == null)
        {
            InitDiscoveryStatuses(galaxy.EmpireCount);
        }

        // Wrecks restored from a save are loaded and registered again, as AddWreckedMothership
        // does for new ones.
        if (wreckedMotherships.Count > 0)
        {
            IGameEntityRepositoryService gameEntityRepositoryService =
                Services.GetService<IGameEntityRepositoryService>();
            for (int index = 0; index < wreckedMotherships.Count; index++)
            {
                wreckedMotherships[index].Load();
                gameEntityRepositoryService.Register(wreckedMotherships[index]);
            }
        }

        if (Roots != null)
        {
            Roots.Load(this);
        }

        // Backward compatibility
        FleetPortalEmpireIndexes = new List<int>(galaxy.EmpireCount);
    }

    /// <summary>
    /// Reverses Load: unsubscribes both handlers, releases visibility, exploration, roots and
    /// wrecks, and clears links, encounter data and docked fleets. Hacking lists, past encounters
    /// and the distance cache are not touched.
    /// </summary>
    public virtual void Release()
    {
        Game.AssertNotNull(Links);
        Links.Clear();
        if (Visibility != null)
        {
            Visibility.OnLayerChanged -= GalaxyNodeVisibility_OnLayerChanged;
            Visibility.Release();
        }

        if (Exploration != null)
        {
            Exploration.OnStateChanged -= Exploration_OnStateChanged;
            Exploration.Release();
        }

        this.playerControllerRepository = null;
        if (Roots != null)
        {
            Roots.Dispose();
        }

        ReleaseEncounterEntityDefinitions();
        ReleaseEncounterGlobalEffectDescriptors();
        if (encounterArenaSelectionPrerequisiteContext != null)
        {
            // The context is emptied and then dropped, so
            // EncounterArenaSelectionPrerequisiteContext returns null afterwards.
            encounterArenaSelectionPrerequisiteContext.SimulationObject = null;
            encounterArenaSelectionPrerequisiteContext.InterpreterContext.Clear();
            encounterArenaSelectionPrerequisiteContext = null;
        }

        for (int i = 0; i < wreckedMotherships.Count; i++)
        {
            wreckedMotherships[i].Release();
        }

        wreckedMotherships.Clear();
        dockedFleets.Clear();
        if (FleetPortalEmpireIndexes != null)
        {
            FleetPortalEmpireIndexes.Clear();
            FleetPortalEmpireIndexes = null;
        }
    }

    public virtual void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluences)
    {
        // The previous system is kept so the event can report both old and new values. The event
        // fires even when the same system is assigned again.
        ColonizedStarSystem systemWhichInfluences2 = SystemWhichInfluences;
        SystemWhichInfluences = systemWhichInfluences;
        if (systemWhichInfluences != null)
        {
            systemWhichInfluencesGUID = systemWhichInfluences.GUID;
        }

        if (SystemWhichInfluencesChanged != null)
        {
            SystemWhichInfluencesChanged(this,
                new SystemWhichInfluencesChangeEventArgs(systemWhichInfluences2, SystemWhichInfluences));
        }
    }

    public virtual void UndockEntity(Fleet entity)
    {
        // The Remove event is raised even if the fleet was not docked.
        dockedFleets.Remove(entity);
        NotifyDockedEntitiesCollectionChanged(CollectionChangeAction.Remove, entity);
    }

    public void OnEncounterFinalized()
    {
        if (EncounterFinalized != null)
        {
            EncounterFinalized(this, new EventArgs());
        }
    }

    public void OnEncounterReported(int turn)
    {
        // A report on the same turn as the newest entry increments that entry; otherwise a new
        // entry goes to the front. For example, two reports on turn 5 and then one on turn 7 leave
        // the turn 7 entry first and the turn 5 entry, incremented once, second.
        if (pastEncounters.Count > 0 && pastEncounters[0].Turn == turn)
        {
            pastEncounters[0].EncountersCount++;
        }
        else
        {
            pastEncounters.Insert(0, new PastEncounter(turn));
        }

        if (OnPastEncounterAdded != null)
        {
            OnPastEncounterAdded(this, 1);
        }
    }

    public void OnTradingRoutesIncomeRefreshed()
    {
        if (TradingRoutesIncomeRefreshed != null)
        {
            TradingRoutesIncomeRefreshed(this, new EventArgs());
        }
    }

    public virtual void NotifyDockedFleetsModified()
    {
        if (DockedFleetsModified != null)
        {
            DockedFleetsModified(this, new EventArgs());
        }
    }

    public void NotifyFleetPortalsModified()
    {
        if (FleetPortalsModified != null)
        {
            // Passes null instead of an EventArgs instance, as the time-bubble, hacking and probe
            // notifiers below also do, so handlers must not use the second argument.
            FleetPortalsModified(this, null);
        }
    }

    public virtual void NotifyTimeBubbleChanged()
    {
        if (TimeBubbleChanged != null)
        {
            TimeBubbleChanged(this, null);
        }
    }

    public void NotifyHackingChanged()
    {
        if (HackingChanged != null)
        {
            HackingChanged(this, null);
        }
    }

    public void NotifyDetectionProbeChanged()
    {
        if (DetectionProbeChanged != null)
        {
            DetectionProbeChanged(this, null);
        }
    }

    public virtual void NotifyFleetIntercepted(Empire empire, Fleet fleet)
    {
        if (FleetIntercepted != null)
        {
            FleetIntercepted(this, new FleetInterceptedEventArgs(empire, fleet));
        }
    }

    public override string ToString()
    {
        // Goes through LocalizedName, so the first call after a rename localizes the name again.
        return string.Format("{0} ({1})", LocalizedName, GUID);
    }

    public abstract bool TryResolve(out string mappingName);

    public abstract bool TryResolve(out InterpreterContext context);

    public abstract StaticString Name { get; set; }

    protected void InitEncounterArenaSelectionVariation()
    {
        // The subclass picks the registry key first. With no key, or no value stored under it, the
        // variation is 1.
        InitEncounterArenaSelectionVariationMaxRegistryKey();
        if (encounterArenaBackgroundVariationMaxRegistryKey != (StaticString)null)
        {
            int maxVariation = 0;
            if (Cyrotor.Unity.Runtime.Runtime.Registry.TryGetValue(encounterArenaBackgroundVariationMaxRegistryKey,
                out maxVariation))
            {
                // Unity's integer Random.Range excludes its upper bound, so maxVariation + 1 makes the
                // maximum itself possible. For example, a registry value of 3 gives 1, 2 or 3.
                encounterArenaSelectionVariation = UnityEngine.Random.Range(1, maxVariation + 1);
            }
            else
            {
                encounterArenaSelectionVariation = 1;
            }
        }
        else
        {
            encounterArenaSelectionVariation = 1;
        }
    }

    protected abstract void InitEncounterArenaSelectionPrerequisiteContext();

    protected abstract void InitEncounterArenaSelectionVariationMaxRegistryKey();

    protected virtual void InitDiscoveryStatuses(int empiresCount)
    {
        // One false entry per empire, sized by the caller's count.
        DiscoveryStatuses = new bool[empiresCount];
        for (int i = 0; i < empiresCount; i++)
        {
            DiscoveryStatuses[i] = false;
        }
    }

    protected virtual void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        // The interior department is told about every exploration change before anything else
        // happens.
        DepartmentOfTheInterior agency = e.Empire.GetAgency<DepartmentOfTheInterior>();
        if (agency != null)
        {
            agency.NotifyNodeExplorationStateChange(this, false);
        }

        // Acts only on the first crossing into Localized or beyond, for example from Unrevealed to
        // Revealed, and not on Localized to Revealed. Hero experience is awarded only when a game
        // exists, and then the discovery radius is revealed to that empire.
        if (e.State >= EntityExploration.State.Localized && e.PreviousState < EntityExploration.State.Localized)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            if (gameService.Game != null)
            {
                NotifyDiscovery(e.Empire, e.PreviousState);
            }

            var visibilityService = Services.GetService<IVisibilityService>();
            Game.AssertNotNull(visibilityService);
            visibilityService.RevealAround(GalaxyPosition, Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(NodeDiscoveryVisionRadiusKey),
                e.Empire);
        }
    }

    protected virtual void NotifyDiscovery(Empire empire, EntityExploration.State previousState)
    {
        // Does nothing for an empire without a server player controller.
        if (empire.PlayerControllers.Server == null)
        {
            return;
        }

        var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
        {
            Fleet fleet = departmentOfDefense.Fleets[i];
            if (fleet.AssignedHero == null)
            {
                continue;
            }

            float distanceToNode = Cyrotor.Unity.Framework.GalaxyPosition.Distance(fleet.GalaxyPosition, GalaxyPosition);
            // A hero-led fleet qualifies when its vision range plus the node's radius of 2 exceeds
            // its distance to the node. For example, a vision range of 5 gives a reach of 7: a
            // fleet 6.5 away earns experience and one 7 away does not.
            if (fleet.VisionRange + VisibilityRadius > distanceToNode)
            {
                float fromFormula =
                    fleet.AssignedHero.GetExperienceFromFormula(Hero.ExperienceFormulas.NodeDiscovered, null);
                OrderSetHeroProperties order = new OrderSetHeroProperties(empire.Index, fleet.AssignedHero,
                    fleet.AssignedHero.Experience + fromFormula, null, null);
                empire.PlayerControllers.Server.PostOrder(order);
            }
        }
    }

    private void GalaxyNodeVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        // Layer events for other entities are ignored.
        if (e.GameEntity != this)
        {
            return;
        }

        // Maps the layer to an exploration state for the major empire concerned: Unknown to
        // Unrevealed, Known or Marked to Localized, Visible or Exposed to Revealed. A state change
        // can in turn run Exploration_OnStateChanged.
        switch (e.Layer)
        {
            case EntityVisibility.Layer.Unknown:
                Exploration.SetState(e.MajorEmpire, EntityExploration.State.Unrevealed);
                return;
            case EntityVisibility.Layer.Known:
            case EntityVisibility.Layer.Marked:
                Exploration.SetState(e.MajorEmpire, EntityExploration.State.Localized);
                return;
            case EntityVisibility.Layer.Visible:
            case EntityVisibility.Layer.Exposed:
                Exploration.SetState(e.MajorEmpire, EntityExploration.State.Revealed);
                return;
            default:
                return;
        }
    }

    private float[] GetAlliedMilitaryPower()
    {
        var gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        // The slots follow game.Empires order, and an empire with no qualifying defenders keeps 0.
        Empire[] empires = (gameService.Game as Game).Empires;
        var militaryPowerByEmpire = new float[empires.Length];

        var fleets = new List<Fleet>();
        for (int i = 0; i < empires.Length; i++)
        {
            Empire empire = empires[i];
            // The list is cleared for each empire because FillDefenderFleets appends to it.
            fleets.Clear();
            FillDefenderFleets(empire, fleets);
            for (int j = 0; j < fleets.Count; j++)
            {
                Fleet fleet = fleets[j];
                // Each fleet contributes its military power scaled by its shown-power multiplier.
                militaryPowerByEmpire[i] += fleet.MilitaryPower(SimulationProperties.Ship.MilitaryPower) *
                            fleet.GetPropertyValue(SimulationProperties.Ship.ShownMilitaryPowerMultiplier);
            }
        }

        return militaryPowerByEmpire;
    }

    public ulong[] GetOpperationBreaches()
    {
        var guids = new List<ulong>();
        var hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);
        ReadOnlyCollection<DefenseHackingProgramEncounter> breachedOperations =
            hackingService.GetDefenseHackingProgramEncounters(NodePosition);
        // A null result from the hacking service gives an empty array.
        if (breachedOperations == null)
        {
            return new ulong[0];
        }

        int encountersCount = breachedOperations.Count;
        for (int index = 0; index < encountersCount; index++)
        {
            guids.Add((ulong)breachedOperations[index].OperationGUID);
        }

        return guids.ToArray();
    }

    private void OnFleetDocked(Fleet entity, bool fireEvents)
    {
        // Docking lifts the fleet's empire to Revealed exploration of this node even when
        // fireEvents is false. Lower states are raised and Revealed is left alone.
        Empire empire = entity.Empire;
        if (empire != null && Exploration.GetState(empire) < EntityExploration.State.Revealed)
        {
            Exploration.SetState(empire, EntityExploration.State.Revealed);
        }

        if (!fireEvents)
        {
            return;
        }

        var eventService = Services.GetService<IEventService>();
        IGameService gameService = Services.GetService<IGameService>();
        var game = gameService.Game as Game;
        Game.Assert(game != null);
        eventService.Notify(new EventFleetDocked(entity.Empire, this, entity));
        // For each empire whose interior department owns a star system at this node, a score event
        // is sent, so an empire can score from another empire's fleet docking.
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire2 = game.Empires[i];
            DepartmentOfTheInterior agency = empire2.GetAgency<DepartmentOfTheInterior>();
            if (agency != null)
            {
                ColonizedStarSystem starSystem = agency.GetStarSystem(NodePosition, false);
                if (starSystem != null)
                {
                    eventService.Notify(new ScoreProviderEvent(empire2, ScoreProviderEvent.OwnedNodeGotDockedTo));
                }
            }
        }
    }

    #region Serialized fields

    #region Not version-specific data

    /// <summary>
    /// Filled by GameNode_SerializeElements when both writing and reading, and read by Load to
    /// rebuild dockedFleets.
    /// </summary>
    private List<GameEntityGUID> serializeFleetsGuids;

    #endregion
    
    #endregion
}
