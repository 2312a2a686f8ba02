/*
 * Represents a backdoor that an empire holds on a map node. The backdoor can start hacking
 * operations and can itself be targeted. While a visible enemy defense program sits on its node,
 * it counts down toward its own destruction. The constructor builds the simulation object, and
 * LoadGame must then run: it resolves Empire and GameNode from the stored index and position,
 * registers the backdoor on its node and neighbours, and subscribes to node and technology events.
 * UpdateDestructionIFN keeps the countdown in step with the node's programs, ClientEndTurn
 * advances it each turn, and Dispose undoes every registration that LoadGame made.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class HackingOperationBackdoor : SimulationObjectWrapper, Cyrotor.Serialization.ISerializable, IHackingOperationStart, IHackingOperationTarget, IHackingOperationEntity, IGameEntityWithPosition, ILocalizedNameProvider, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity
{
    /// <summary>
    /// Key used to look up the shared simulation descriptor in the SimulationDescriptor database.
    /// </summary>
    public static readonly StaticString ClassDescriptorName = "ClassHackingOperationBackdoor";
    private static SimulationDescriptor classDescriptor;

    /// <summary>
    /// Index into game.Empires and into Visibility. The Empire object is not serialized; LoadGame
    /// resolves it from this index.
    /// </summary>
    private int empireIndex;

    /// <summary>
    /// Set only while the owner lacks wormhole technology and the technology event is subscribed. A
    /// non-null value tells Dispose there is a handler to remove.
    /// </summary>
    private DepartmentOfScience departmentOfScience;

    /// <summary>
    /// Holds -1 while no visible enemy defense program is on the node. Otherwise it counts the turn
    /// ends spent under such a program, starting at 0. It is serialized, so the countdown survives
    /// a save.
    /// </summary>
    private int turnsSpentWithEnemyDefenseProgram = -1;

    /// <summary>
    /// Nodes this backdoor was added to as a neighbour backdoor. Dispose uses the list to remove it
    /// from exactly those nodes, and the technology handler uses it to avoid adding a node twice.
    /// </summary>
    private List<GameNode> neighbours = new List<GameNode>();

    /// <summary>
    /// Only the owning empire starts with visibility: with empiresCount 4 and empireIndex 2,
    /// Visibility is {false, false, true, false}. Empire and GameNode stay null until LoadGame
    /// runs.
    /// </summary>
    public HackingOperationBackdoor(GameEntityGUID guid, int empireIndex, NodePosition nodePosition, int empiresCount) : base("HackingOperationBackdoor#" + guid)
    {
        this.GUID = guid;
        this.empireIndex = empireIndex;
        this.NodePosition = nodePosition;
        this.Visibility = new bool[empiresCount];
        this.Visibility[this.empireIndex] = true;
        this.BuildSimulationObject();
    }

    /// <summary>
    /// Leaves Visibility null and adds no descriptor. For an instance made this way,
    /// SerializeAttributes and SerializeElements are the methods that assign GUID, the empire
    /// index, the position, the counter and Visibility.
    /// </summary>
    public HackingOperationBackdoor()
    {
    }

    /// <summary>
    /// Looked up in the database on first access and cached in a static field shared by all
    /// backdoors. Any access that finds the cached value null attempts the lookup again and logs an
    /// error if it fails.
    /// </summary>
    public static SimulationDescriptor ClassDescriptor
    {
        get
        {
            if (HackingOperationBackdoor.classDescriptor == null)
            {
                IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
                Diagnostics.Assert(database != null);
                if (!database.TryGetValue(ClassDescriptorName, out HackingOperationBackdoor.classDescriptor))
                {
                    Diagnostics.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[] { ClassDescriptorName });
                }
            }
            return HackingOperationBackdoor.classDescriptor;
        }
    }

    public GameEntityGUID GUID { get; private set; }

    public Empire Empire { get; private set; }

    public GameNode GameNode { get; private set; }

    public NodePosition NodePosition { get; private set; }

    /// <summary>
    /// Empty until LoadGame has resolved GameNode.
    /// </summary>
    public string LocalizedName
    {
        get
        {
            if (this.GameNode == null)
            {
                return string.Empty;
            }
            return this.GameNode.LocalizedName;
        }
    }

    /// <summary>
    /// Zero until LoadGame has resolved GameNode.
    /// </summary>
    public GalaxyPosition GalaxyPosition
    {
        get
        {
            if (this.GameNode == null)
            {
                return GalaxyPosition.Zero;
            }
            return this.GameNode.GalaxyPosition;
        }
    }

    public bool[] Visibility { get; private set; }

    /// <summary>
    /// Returns the remaining turns, or -1 when no countdown is running. The property value is
    /// rounded up first: with TurnsBeforeDestruction 2.5 and 1 turn spent, ceil gives 3 and the
    /// result is 2.
    /// </summary>
    public int TurnsBeforeDestruction
    {
        get
        {
            if (this.turnsSpentWithEnemyDefenseProgram < 0)
            {
                return -1;
            }
            return (int)Math.Ceiling(GetPropertyValue(SimulationProperties.HackingOperationBackdoor.TurnsBeforeDestruction)) - this.turnsSpentWithEnemyDefenseProgram;
        }
    }

    /// <summary>
    /// Must run after construction or deserialization and before any member that uses Empire or
    /// GameNode. Wormhole-capable empires register on the neighbours from GetNeighbours(true, ...).
    /// Other empires register on GetNeighbours(false, ...) and listen for unlocked technologies so
    /// the set can be widened later.
    /// </summary>
    public void LoadGame(Game game)
    {
        this.Empire = game.Empires[this.empireIndex];
        Diagnostics.Assert(this.Empire != null);

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Diagnostics.Assert(positioningService != null);

        this.GameNode = positioningService.GetGameNode(this.NodePosition);
        Diagnostics.Assert(this.GameNode != null);

        // Registers on the node before notifying so listeners see this backdoor, then subscribes
        // so later program changes re-evaluate the countdown.
        this.GameNode.HackingOperationBackdoors.Add(this);
        this.GameNode.NotifyHackingChanged();
        this.GameNode.HackingChanged += this.GameNode_HackingChanged;

        if (this.Empire.HasWormholeTechnology)
        {
            // For empires with the wormhole technology, neighbours are immediately available
            foreach (GameNode neighbour in this.GameNode.GetNeighbours(true, this.empireIndex))
            {
                neighbour.NeighbourHackingOperationBackdoors.Add(this);
                neighbour.NotifyHackingChanged();
                this.neighbours.Add(neighbour);
            }
        }
        else
        {
            // For empires without the wormhole technology, neighbours are available only after the technology has been acquired
            foreach (GameNode neighbour in this.GameNode.GetNeighbours(false, this.empireIndex))
            {
                neighbour.NeighbourHackingOperationBackdoors.Add(this);
                neighbour.NotifyHackingChanged();
                this.neighbours.Add(neighbour);
            }

            this.departmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
            Diagnostics.Assert(this.departmentOfScience != null);
            this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
        }

        // Reconciles a loaded counter with the node as it is now. A saved value of 0 or more is
        // kept if a visible enemy defense program is still present; otherwise the counter drops to
        // -1.
        this.UpdateDestructionIFN();
    }

    /// <summary>
    /// Advances the countdown once per turn end. Take TurnsBeforeDestruction 3 and a counter
    /// starting at 0. After the second turn end the counter is 2, which reaches 3 - 1, so a
    /// soon-destroyed event is sent. After the third it is 3, and the backdoor is destroyed on
    /// behalf of the empire owning the colony at this position.
    /// </summary>
    public void ClientEndTurn()
    {
        if (this.turnsSpentWithEnemyDefenseProgram >= 0)
        {
            this.turnsSpentWithEnemyDefenseProgram++;

            float turnsBeforeDestruction = GetPropertyValue(SimulationProperties.HackingOperationBackdoor.TurnsBeforeDestruction);

            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Diagnostics.Assert(colonizedStarSystemRepositoryService != null);

            ColonizedStarSystem colony;
            // A colony at this position is asserted. Its empire is credited with the destruction
            // and named in the warning event.
            colonizedStarSystemRepositoryService.TryGetColony(this.NodePosition, out colony);
            Diagnostics.Assert(colony != null);

            if (this.turnsSpentWithEnemyDefenseProgram >= turnsBeforeDestruction)
            {
                IHackingService hackingService = Services.GetService<IHackingService>();
                Diagnostics.Assert(hackingService != null);

                hackingService.DestroyHackingOperationBackdoor(this, colony.Empire, false);
            }
            else if (this.turnsSpentWithEnemyDefenseProgram >= turnsBeforeDestruction - 1)
            {
                IEventService eventService = Services.GetService<IEventService>();
                Diagnostics.Assert(eventService != null);

                eventService.Notify(new EventHackingOperationBackdoorSoonDestroyed(this.Empire, colony.Empire, this.GameNode, this));
            }
        }
    }

    /// <summary>
    /// A null target only checks that hacking is available at all. Otherwise the checks run in
    /// order: same node, then the target's own rules, then an optional pathfinding request. Each
    /// rejection made directly here adds its flag before returning false.
    /// </summary>
    public bool CanHack(IHackingOperationTarget target, bool checkPath, bool isTrace, GameEntityGUID reroutedOperationGUID = default(GameEntityGUID), List<FailureInfo> failureInfos = null)
    {
        IHackingService hackingService = Services.GetService<IHackingService>();
        Diagnostics.Assert(hackingService != null);

        if (!hackingService.IsHackingAvailable)
        {
            return false;
        }

        if (target == null)
        {
            return true;
        }

        if (target.NodePosition == this.NodePosition)
        {
            FailureInfo.Add(FailureFlags.HackingOnSelf, failureInfos);
            return false;
        }

        if (target.CanBeHacked(this, isTrace, reroutedOperationGUID, failureInfos) == false)
        {
            return false;
        }

        if (checkPath == true)
        {
            // Check path
            float warpHackingSpeed = this.Empire.GetPropertyValue(SimulationProperties.Empire.HackingWarpSpeed);
            float hackingSpeed = this.Empire.GetPropertyValue(SimulationProperties.Empire.HackingNonWarpSpeed);
            float movementRange = this.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingFreeMoveRange);
            // The path request uses the empire's current hacking speeds and free move range, so
            // reachability follows those properties. A null path means the target cannot be
            // reached.
            PathfindingData pathfindingData = new PathfindingData(warpHackingSpeed, hackingSpeed, hackingSpeed, 0f, movementRange, this.Empire.Index);
            PathfindingRequestSettings pathfindingSettings = new PathfindingRequestSettings(PathfindingFlags.Hacking, 0L);
            IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
            Diagnostics.Assert(pathfindingService != null);

            GalaxyPath path = pathfindingService.FindPath(pathfindingData, this.NodePosition, target.NodePosition, pathfindingSettings);
            if (path == null)
            {
                FailureInfo.Add(FailureFlags.HackingPathInvalid, failureInfos);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Rejects a start owned by the same empire, and a start on this very node without adding any
    /// failure flag. It then rejects a target that the starting empire already hacks with an
    /// operation of the same trace kind.
    /// </summary>
    public bool CanBeHacked(IHackingOperationStart start, bool isTrace, GameEntityGUID reroutedOperationGUID, List<FailureInfo> failureInfos = null)
    {
        if (start.Empire == this.Empire)
        {
            FailureInfo.Add(FailureFlags.HackingOwnSystem, failureInfos);
            return false;
        }

        if (start.NodePosition == this.NodePosition)
        {
            return false;
        }

        IHackingService hackingService = Services.GetService<IHackingService>();
        Diagnostics.Assert(hackingService != null);

        ReadOnlyCollection<HackingOperation> empireHackingOperations = hackingService.GetEmpireHackingOperations(start.Empire);
        for (int i = 0; i < empireHackingOperations.Count; i++)
        {
            HackingOperation hackingOperation = empireHackingOperations[i];

            // If we are checking capability to  change the destination of an already existing hacking operation, ignore the operation that will be rerouted.
            if (hackingOperation.GUID == reroutedOperationGUID)
            {
                continue;
            }

            // Trace and non-trace operations are counted separately, so one of each may target the
            // same backdoor.
            if (hackingOperation.IsTraceOperation != isTrace)
            {
                continue;
            }

            // If it's the same operation type, targeting the same object, then this is not possible
            if (hackingOperation.Target == this)
            {
                FailureInfo.Add(FailureFlags.TargetAlreadyHacked, failureInfos);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reverses LoadGame. It unsubscribes and unregisters from the node, the neighbours and the
    /// science department, notifying each node so its listeners refresh. The null checks let it run
    /// on an instance that never loaded, and nulling neighbours makes a second call skip the
    /// neighbour loop.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        this.Empire = null;
        if (this.GameNode != null)
        {
            this.GameNode.HackingChanged -= this.GameNode_HackingChanged;
            this.GameNode.HackingOperationBackdoors.Remove(this);
            this.GameNode.NotifyHackingChanged();

            this.GameNode = null;
        }

        if (this.neighbours != null)
        {
            for (int i = 0; i < this.neighbours.Count; i++)
            {
                GameNode neighbour = this.neighbours[i];
                neighbour.NeighbourHackingOperationBackdoors.Remove(this);
                neighbour.NotifyHackingChanged();
            }

            this.neighbours.Clear();
            this.neighbours = null;
        }

        if (this.departmentOfScience != null)
        {
            this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            this.departmentOfScience = null;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Stores only identity, owner index, position and the countdown; LoadGame rebuilds Empire,
    /// GameNode and the neighbour registrations. Each value is assigned back from the serializer
    /// call, so one method handles both directions.
    /// </summary>
    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.empireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.empireIndex);
        this.NodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", this.NodePosition);
        this.turnsSpentWithEnemyDefenseProgram = serializer.SerializeAttribute<int>("TurnsSpentWithEnemyDefenseProgram", this.turnsSpentWithEnemyDefenseProgram);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Holds one entry per empire. UpdateDestructionIFN uses it to decide which enemy defense
        // programs count.
        this.Visibility = serializer.SerializeElement<bool>("Visibility", this.Visibility);
    }

    /// <summary>
    /// Scans the node's programs for a defense program from another empire whose index is marked in
    /// Visibility; the first match is enough. A match starts the counter at 0 only if it was
    /// stopped, so unrelated node changes do not restart the countdown. With no match the counter
    /// is set to -1, so progress is lost if the program leaves.
    /// </summary>
    private void UpdateDestructionIFN()
    {
        DefenseHackingProgram defenseHackingProgram = null;

        for (int i = 0; i < this.GameNode.HackingPrograms.Count; i++)
        {
            DefenseHackingProgram candidate = this.GameNode.HackingPrograms[i] as DefenseHackingProgram;
            if (candidate != null && candidate.Initiator != this.Empire)
            {
                if (this.Visibility[candidate.Initiator.Index])
                {
                    defenseHackingProgram = candidate;
                    break;
                }
            }
        }

        // A defense program can hack our backdoor
        if (defenseHackingProgram != null)
        {
            // Start counter if not started
            if (this.turnsSpentWithEnemyDefenseProgram < 0)
            {
                this.turnsSpentWithEnemyDefenseProgram = 0;
            }
        }
        else
        {
            this.turnsSpentWithEnemyDefenseProgram = -1;
        }
    }

    /// <summary>
    /// Adds the shared class descriptor to the simulation object and then refreshes it. The
    /// GetPropertyValue calls in this class read from that object.
    /// </summary>
    private void BuildSimulationObject()
    {
        Diagnostics.Assert(HackingOperationBackdoor.ClassDescriptor != null);
        this.SimulationObject.AddDescriptor(HackingOperationBackdoor.ClassDescriptor);
        this.Refresh(false);
    }

    #region Event Handlers
    /// <summary>
    /// Re-evaluates the countdown whenever hacking on the node changes.
    /// </summary>
    private void GameNode_HackingChanged(object sender, EventArgs e)
    {
        this.UpdateDestructionIFN();
    }

    /// <summary>
    /// Runs on every technology unlock but acts only once the empire has wormhole technology. It
    /// then unsubscribes itself and adds the wider neighbour set, skipping nodes already registered
    /// in LoadGame so no node holds this backdoor twice.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
    {
        if (this.Empire.HasWormholeTechnology)
        {
            this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            this.departmentOfScience = null;

            // For empires with the wormhole technology, neighbours are immediately available
            foreach (GameNode neighbour in this.GameNode.GetNeighbours(true, this.empireIndex))
            {
                if (!this.neighbours.Contains(neighbour))
                {
                    neighbour.NeighbourHackingOperationBackdoors.Add(this);
                    neighbour.NotifyHackingChanged();
                    this.neighbours.Add(neighbour);
                }
            }
        }
    }
    #endregion
}
