/*
 * Holds one mover's movement state as the pathfinding cost code reads it: a movement point pool, a
 * speed per movement method, a portal cost cap, a free-move range limit, the owning empire index
 * and the leg being travelled. Values come from the constructors or from Copy. They persist either
 * as a fixed binary layout through Serialize and Deserialize, or as named attributes through
 * SerializeAttributes. PathfindingManager.GetTransitionCost reads the speeds to price each step,
 * and IsGalaxyPathValid drains and refills CurrentMovementPoints on a copy while it walks a path.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using System;
using System.IO;

public class PathfindingData : IBinarySerializable, ISerializable {
    /// <summary>
    /// Points left in the current turn. IsGalaxyPathValid subtracts each step cost from it and
    /// resets it to MaximumMovementPoints once it reaches zero or below.
    /// </summary>
    public float CurrentMovementPoints;

    public float MaximumMovementPoints;

    public float FreeMovementSpeed;

    public float WarpSpeed;

    public float WormholeSpeed;

    /// <summary>
    /// When positive, caps the cost of a portal step; zero or a negative value leaves portal cost
    /// uncapped.
    /// </summary>
    public float PortalMaximumCost;

    /// <summary>
    /// A positive value forbids free movement on any segment at least this long; zero or a negative
    /// value means no range limit.
    /// </summary>
    public float FreeMoveMaximumRange;

    /// <summary>
    /// Index into Game.Empires. A negative value makes the exploration checks treat nodes and links
    /// as revealed, and also skips the portal, border and citadel rules.
    /// </summary>
    public int EmpireIndex;

    /// <summary>
    /// Together with NextNode, marks the leg already being travelled. GetTransitionCost skips its
    /// vision, visibility, portal, border and citadel rules for exactly that start/goal pair, and a
    /// valid PreviousNode also matters under hostile roots.
    /// </summary>
    public NodePosition PreviousNode;

    public NodePosition NextNode;

    public PathfindingData() {
    }

    public PathfindingData(float currentMovementPoints, float maximumMovementPoints, float warpSpeed, float freeMovementSpeed, float wormholeSpeed, float portalMaximumCost, float freeMoveMaximumRange, int empireIndex, NodePosition previousNode, NodePosition nextNode) {
        this.CurrentMovementPoints = currentMovementPoints;
        this.FreeMovementSpeed = freeMovementSpeed;
        this.MaximumMovementPoints = maximumMovementPoints;
        this.WarpSpeed = warpSpeed;
        this.WormholeSpeed = wormholeSpeed;
        this.PortalMaximumCost = portalMaximumCost;
        this.FreeMoveMaximumRange = freeMoveMaximumRange;
        this.EmpireIndex = empireIndex;
        this.PreviousNode = previousNode;
        this.NextNode = nextNode;
    }

    /// <summary>
    /// Starts with an empty movement pool and no current leg, since both nodes are
    /// NodePosition.Invalid.
    /// </summary>
    public PathfindingData(float warpSpeed, float freeMovementSpeed, float wormholeSpeed, float portalMaximumCost, float freeMoveMaximumRange, int empireIndex) : this(0f, 0f, warpSpeed, freeMovementSpeed, wormholeSpeed, portalMaximumCost, freeMoveMaximumRange, empireIndex, NodePosition.Invalid, NodePosition.Invalid) {
    }

    /// <summary>
    /// Takes the empire's base speeds and portal cap; a free-move range of 0 means unlimited in
    /// GetTransitionCost.
    /// </summary>
    public PathfindingData(Empire empire) : this(empire.BaseWarpSpeed, empire.BaseFreeMovementSpeed, empire.BaseWormholeSpeed, empire.BasePortalMaximumCost, 0f, empire.Index) {
    }

    /// <summary>
    /// Overwrites every field from the source. IsGalaxyPathValid uses this to reset its reusable
    /// scratch instance before each walk.
    /// </summary>
    public void Copy(PathfindingData pathfindingData) {
        if (pathfindingData == null)
        {
            throw new System.ArgumentNullException("pathfindingData");
        }
        this.CurrentMovementPoints = pathfindingData.CurrentMovementPoints;
        this.FreeMovementSpeed = pathfindingData.FreeMovementSpeed;
        this.MaximumMovementPoints = pathfindingData.MaximumMovementPoints;
        this.WarpSpeed = pathfindingData.WarpSpeed;
        this.WormholeSpeed = pathfindingData.WormholeSpeed;
        this.PortalMaximumCost = pathfindingData.PortalMaximumCost;
        this.FreeMoveMaximumRange = pathfindingData.FreeMoveMaximumRange;
        this.EmpireIndex = pathfindingData.EmpireIndex;
        this.PreviousNode = pathfindingData.PreviousNode;
        this.NextNode = pathfindingData.NextNode;
    }

    /// <summary>
    /// Reads in exactly the order Serialize writes, which differs from declaration order:
    /// FreeMovementSpeed comes before MaximumMovementPoints. Changing the order in one method
    /// without the other would misread stored data.
    /// </summary>
    public void Deserialize(BinaryReader reader) {
        this.CurrentMovementPoints = reader.ReadSingle();
        this.FreeMovementSpeed = reader.ReadSingle();
        this.MaximumMovementPoints = reader.ReadSingle();
        this.WarpSpeed = reader.ReadSingle();
        this.WormholeSpeed = reader.ReadSingle();
        this.PortalMaximumCost = reader.ReadSingle();
        this.FreeMoveMaximumRange = reader.ReadSingle();
        this.EmpireIndex = reader.ReadInt32();
        this.PreviousNode = NodePosition.Deserialize(reader);
        this.NextNode = NodePosition.Deserialize(reader);
    }

    public void Serialize(BinaryWriter writer) {
        writer.Write(this.CurrentMovementPoints);
        writer.Write(this.FreeMovementSpeed);
        writer.Write(this.MaximumMovementPoints);
        writer.Write(this.WarpSpeed);
        writer.Write(this.WormholeSpeed);
        writer.Write(this.PortalMaximumCost);
        writer.Write(this.FreeMoveMaximumRange);
        writer.Write(this.EmpireIndex);
        NodePosition.Serialize(writer, this.PreviousNode);
        NodePosition.Serialize(writer, this.NextNode);
    }

    /// <summary>
    /// Each call writes the current value and assigns back the returned one, so the same method
    /// serves both saving and loading.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) {
        this.CurrentMovementPoints = serializer.SerializeAttribute<float>("CurrentMovementPoints", this.CurrentMovementPoints);
        this.FreeMovementSpeed = serializer.SerializeAttribute<float>("FreeMovementSpeed", this.FreeMovementSpeed);
        this.MaximumMovementPoints = serializer.SerializeAttribute<float>("MaximumMovementPoints", this.MaximumMovementPoints);
        this.WarpSpeed = serializer.SerializeAttribute<float>("WarpSpeed", this.WarpSpeed);
        this.WormholeSpeed = serializer.SerializeAttribute<float>("WormholeSpeed", this.WormholeSpeed);
        this.PortalMaximumCost = serializer.SerializeAttribute<float>("PortalMaximumCost", this.PortalMaximumCost);
        this.FreeMoveMaximumRange = serializer.SerializeAttribute<float>("FreeMoveMaximumRange", this.FreeMoveMaximumRange);
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
        this.PreviousNode = serializer.SerializeAttribute<NodePosition>("PreviousNode", this.PreviousNode);
        this.NextNode = serializer.SerializeAttribute<NodePosition>("NextNode", this.NextNode);
    }

    /// <summary>
    /// All state travels as attributes; there are no child elements.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
    }
}
