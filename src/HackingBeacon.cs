/*
 * A hacking beacon is a game entity owned by an empire and placed at a node. Its stats come from a
 * simulation object built from the "ClassHackingBeacon" descriptor. GUID, empire index and
 * creation turn are saved as attributes and the node position as an element. The resolved Empire
 * and GameNode are not saved, so LoadGame rebuilds them and registers the beacon with its node.
 * Charge time grows by one per turn since creation, up to the simulation's MaxChargeTime. Dispose
 * undoes the node registration.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class HackingBeacon : SimulationObjectWrapper, IGameEntity, INodePositionProvider {
    public static readonly StaticString SimulationClass = "ClassHackingBeacon";

    public HackingBeacon(GameEntityGUID guid, int empireIndex, NodePosition nodePosition, int creationTurn, float processingPowerAllocation)
        : base((StaticString)string.Concat("HackingBeacon#", guid)) {
        this.GUID = guid;
        this.EmpireIndex = empireIndex;
        this.NodePosition = nodePosition;
        this.CreationTurn = creationTurn;

        this.BuildSimulationObject(processingPowerAllocation);
    }

    /// <summary>
    /// Sets no fields and adds no descriptor. A beacon made this way has default values until they
    /// are filled by serialization and by LoadGame.
    /// </summary>
    public HackingBeacon() {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) {
        base.SerializeAttributes(serializer, versionProvider);

        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
        this.CreationTurn = serializer.SerializeAttribute<int>("CreationTurn", this.CreationTurn);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
        base.SerializeElements(serializer, versionProvider);

        // NodePosition is written as an element, not an attribute, so it is read back in
        // SerializeElements and not with the other values.
        this.NodePosition = serializer.SerializeElement<NodePosition>("NodePosition", this.NodePosition);
    }

    public GameEntityGUID GUID { get; private set; }

    public int EmpireIndex { get; private set; }

    /// <summary>
    /// Empire and GameNode are not serialized. They stay null until LoadGame resolves them.
    /// </summary>
    public Empire Empire { get; private set; }

    public NodePosition NodePosition { get; private set; }

    public GameNode GameNode { get; private set; }

    public int CreationTurn { get; private set; }

    public int MaxChargeTime {
        // The float simulation property is truncated to an int, so 4.9 gives 4.
        get { return (int)this.SimulationObject.GetPropertyValue(SimulationProperties.HackingBeacon.MaxChargeTime); }
    }

    /// <summary>
    /// Needs NodePosition and EmpireIndex to be set first. EmpireIndex indexes game.Empires
    /// directly, and the node adds this beacon to its own beacon list.
    /// </summary>
    public void LoadGame(Game game) {
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        this.GameNode = positioningService.GetGameNode(this.NodePosition);
        this.GameNode.AddHackingBeacon(this);
        this.Empire = game.Empires[this.EmpireIndex];
    }

    public int GetCurrentChargeTime() {
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);
        // Turns elapsed since creation, capped at MaxChargeTime. With creation turn 9 and max 5,
        // turn 12 gives min(3, 5) = 3 and turn 20 gives min(11, 5) = 5.
        return Mathf.Min(endTurnService.Turn - this.CreationTurn, this.MaxChargeTime);
    }

    protected void BuildSimulationObject(float processingPowerAllocation) {
        IDatabase<SimulationDescriptor> databaseSimulationDescriptor = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(databaseSimulationDescriptor);
        SimulationDescriptor simulationDescriptor = null;
        // If the descriptor is missing, only an error is logged. The object then has no
        // descriptor, and the processing power allocation is not stored.
        if (databaseSimulationDescriptor.TryGetValue(SimulationClass, out simulationDescriptor)) {
            this.SimulationObject.AddDescriptor(simulationDescriptor);
            // The allocation goes in as a base value after the descriptor is added. The simulation
            // refresh then runs before the wrapper's own Refresh(true).
            this.SimulationObject.SetPropertyBaseValue(SimulationProperties.HackingBeacon.BaseProcessingPowerAllocation, processingPowerAllocation);
            this.SimulationObject.Refresh();
            this.Refresh(true);
        }
        else {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[] { SimulationClass });
        }
    }

    protected override void Dispose(bool disposing) {
        // The beacon is removed from its node before the base dispose runs. This is done only when
        // GameNode has been set by LoadGame.
        if (this.GameNode != null) {
            this.GameNode.RemoveHackingBeacon(this);
        }
        this.GameNode = null;
        this.Empire = null;

        base.Dispose(disposing);
    }
}
