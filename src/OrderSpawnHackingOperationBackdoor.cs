/*
 * Asks for a backdoor to be placed at a node position for an empire index held on this class. It
 * also carries a backdoor GUID that the constructor does not set and that has a public setter.
 * Pack writes the empire index, the node position through NodePosition.Serialize, and then the
 * GUID as a ulong; Unpack reads the same three in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnHackingOperationBackdoor : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderSpawnHackingOperationBackdoor");

    [Flow(Control.ClientAuthorized)]
    public int EmpireIndex { get; private set; }

    [Flow(Control.ClientAuthorized)]
    public NodePosition NodePosition { get; private set; }

    [Flow(Control.ServerRequested)]
    public GameEntityGUID BackdoorGUID { get; set; }

    public override StaticString Path
    {
        get
        {
            return OrderSpawnHackingOperationBackdoor.AuthenticationPath;
        }
    }

    public OrderSpawnHackingOperationBackdoor(int empireIndex, NodePosition nodePosition)
    {
        this.EmpireIndex = empireIndex;
        this.NodePosition = nodePosition;
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EmpireIndex);
        NodePosition.Serialize(writer, this.NodePosition);
        // BackdoorGUID is written even when it was never assigned, so the packed size is the same
        // whether or not it has been filled in.
        writer.Write((ulong)this.BackdoorGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = reader.ReadInt32();
        this.NodePosition = NodePosition.Deserialize(reader);
        this.BackdoorGUID = reader.ReadUInt64();
    }

    public override string ToString()
    {
        return string.Format("{0}; EmpireIndex:{1}, NodePosition:{2}, BackdoorGUID:{3}", base.ToString(), this.EmpireIndex, this.NodePosition, this.BackdoorGUID);
    }
}
