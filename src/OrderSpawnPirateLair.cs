/*
 * Order that asks for a pirate lair to be spawned for a target major empire at a star system node.
 * The constructor keeps only the empire's index and the node's position, and the lair and hangar
 * GUIDs are added to the serialized data. Pack and Unpack handle these four values in the same
 * order.
 */
using System.IO;
using Cyrotor;

public class OrderSpawnPirateLair : Cyrotor.Unity.Game.Orders.Order
{
    /// <summary>
    /// Stores the plain index and position values that Pack writes, not the empire and node
    /// objects; both GUID properties stay at their default until set.
    /// </summary>
    public OrderSpawnPirateLair(MajorEmpire targetEmpire, StarSystemNode node)
    {
        this.TargetEmpireIndex = targetEmpire.Index;
        this.NodePosition = node.NodePosition;
    }

    public static StaticString AuthenticationPath = "GameServer/OrderSpawnPirateLair";

    public override StaticString Path { get { return OrderSpawnPirateLair.AuthenticationPath; } }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public int TargetEmpireIndex { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public NodePosition NodePosition { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID LairGUID { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID HangarGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.TargetEmpireIndex);
        // NodePosition.Serialize here and NodePosition.Deserialize in Unpack form a matched pair,
        // so the node's encoding is owned by that type.
        NodePosition.Serialize(writer, this.NodePosition);
        writer.Write((ulong)this.LairGUID);
        writer.Write((ulong)this.HangarGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.TargetEmpireIndex = reader.ReadInt32();
        this.NodePosition = NodePosition.Deserialize(reader);
        this.LairGUID = (GameEntityGUID)reader.ReadUInt64();
        this.HangarGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
