/*
 * Asks to give the roots at one node position to an empire index. The index is kept as a property
 * of this class rather than passed to the base constructor, and it is packed after the node
 * position.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSetRootsOwner : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderSetRootsOwner");

    [Flow(Control.ClientRequested)]
    public NodePosition NodePosition { get; private set; }

    [Flow(Control.ClientRequested)]
    public int EmpireIndex { get; private set; }

    public OrderSetRootsOwner(NodePosition nodePosition, int empireIndex)
    {
        this.NodePosition = nodePosition;
        this.EmpireIndex = empireIndex;
    }

    public override StaticString Path
    {
        get
        {
            return OrderSetRootsOwner.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // NodePosition is written and read through its own static Serialize and Deserialize, so
        // its byte size is whatever those define. EmpireIndex follows it and must be read after
        // it.
        NodePosition.Serialize(writer, this.NodePosition);
        writer.Write(this.EmpireIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.NodePosition = NodePosition.Deserialize(reader);
        this.EmpireIndex = reader.ReadInt32();
    }

    public override string ToString()
    {
        return string.Format("{0}: NodePosition:{1}, EmpireIndex:{2}", base.ToString(), this.NodePosition, this.EmpireIndex);
    }
}
