/*
 * Order that starts a hacking operation from a start entity toward a target, along a path of node
 * positions. It can optionally name an operation it traces, and the created operation's GUID is a
 * GameServer-tagged field. Every constructor requires a path of at least two nodes. One
 * constructor takes GUIDs and node positions directly, another also records the traced operation,
 * and a third takes floats and integer path indexes and converts them. Pack and Unpack share one
 * order: the two GUIDs, a count-prefixed node list, then the two remaining GUIDs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderStartHackingOperation : Cyrotor.Unity.Game.Orders.Order
{
    #region Constructors and destructor
    public OrderStartHackingOperation(GameEntityGUID startGUID, GameEntityGUID targetGUID, NodePosition[] nodePositions)
    {
        this.StartGUID = startGUID;
        this.TargetGUID = targetGUID;
        this.NodePositions = nodePositions;
        // A path needs at least a start node and an end node, so fewer than two positions, or a
        // null array, fail the assertion.
        Game.Assert(this.NodePositions != null && this.NodePositions.Length >= 2);
    }

    /// <summary>
    /// Chains to the first constructor, so the path check runs before the traced operation is
    /// recorded; the other constructors leave TracedOperationGUID at its default.
    /// </summary>
    public OrderStartHackingOperation(GameEntityGUID startGUID, GameEntityGUID targetGUID, NodePosition[] nodePositions, GameEntityGUID tracedOperationGUID)
        : this(startGUID, targetGUID, nodePositions)
    {
        this.TracedOperationGUID = tracedOperationGUID;
    }

    /// <summary>
    /// Float GUIDs are cast to ulong, which drops any fraction, so 12.0 becomes GUID 12. Each path
    /// index becomes a NodePosition through its int constructor, so indexes { 4, 9 } give a
    /// two-node path.
    /// </summary>
    public OrderStartHackingOperation(float startGuid, float targetGuid, Int32[] pathIndexes)
    {
        this.StartGUID = new GameEntityGUID((ulong)startGuid);
        this.TargetGUID = new GameEntityGUID((ulong)targetGuid);
        this.NodePositions = new NodePosition[pathIndexes.Length];
        for (int i = 0; i < pathIndexes.Length; i++)
        {
            this.NodePositions[i] = new NodePosition(pathIndexes[i]);
        }
        Game.Assert(this.NodePositions != null && this.NodePositions.Length >= 2);
    }
    #endregion

    #region Properties
    public static StaticString AuthenticationPath = "GameClient/OrderStartHackingOperation";

    public override StaticString Path
    {
        get { return OrderStartHackingOperation.AuthenticationPath; }
    }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public GameEntityGUID StartGUID { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public GameEntityGUID TargetGUID { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public NodePosition[] NodePositions { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public GameEntityGUID TracedOperationGUID { get; private set; }


    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID HackingOperationGUID { get; set; }
    #endregion

    #region Serialization
    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.StartGUID);
        writer.Write((UInt64)this.TargetGUID);
        // Nodes are written as a count followed by each position in NodePosition's own encoding,
        // and Unpack reads them back the same way.
        writer.Write(this.NodePositions.Length);
        for (Int32 i = 0; i < this.NodePositions.Length; i++)
        {
            NodePosition.Serialize(writer, this.NodePositions[i]);
        }
        // TracedOperationGUID is written even when no constructor set it, so the layout never
        // depends on which constructor built the order.
        writer.Write((UInt64)this.TracedOperationGUID);
        writer.Write((UInt64)this.HackingOperationGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.StartGUID = (GameEntityGUID)reader.ReadUInt64();
        this.TargetGUID = (GameEntityGUID)reader.ReadUInt64();
        Int32 nodePositionCount = reader.ReadInt32();
        this.NodePositions = new NodePosition[nodePositionCount];
        for (Int32 i = 0; i < nodePositionCount; i++)
        {
            this.NodePositions[i] = NodePosition.Deserialize(reader);
        }
        this.TracedOperationGUID = (GameEntityGUID)reader.ReadUInt64();
        this.HackingOperationGUID = (GameEntityGUID)reader.ReadUInt64();
    }
    #endregion

    #region Debug
    public override string ToString()
    {
        StringBuilder nodes = new StringBuilder();
        // Needs at least one node. The first node is appended through its Int16 conversion and
        // each later one after a comma, so three nodes render as a,b,c.
        nodes.Append((Int16)this.NodePositions[0]);
        for (Int32 i = 1; i < this.NodePositions.Length; i++)
        {
            nodes.AppendFormat(",{0}", this.NodePositions[i]);
        }
        return String.Format("{0}; StartGUID:{1}, TargetGUID:{2}, NodePositions:{3}, HackingOperationGUID:{4}, TracedOperationGUID:{5}",
            base.ToString(), this.StartGUID, this.TargetGUID, nodes, this.HackingOperationGUID, this.TracedOperationGUID);
    }
    #endregion
}
