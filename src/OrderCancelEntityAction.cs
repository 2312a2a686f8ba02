/*
 * Requests that an empire cancel an entity action identified by a 64-bit id, with an optional
 * refund flag. Pack and Unpack move the id and then the flag after the base data.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCancelEntityAction : Order
{
    /// <summary>
    /// The entityIndex argument is stored as EntityActionId. Refund defaults to false when omitted.
    /// </summary>
    public OrderCancelEntityAction(int empireIndex, ulong entityIndex, bool refund = false)
        : base(empireIndex)
    {
        this.EntityActionId = entityIndex;
        this.Refund = refund;
    }

    public static StaticString AuthenticationPath = "DepartmentOfLabour/OrderCancelEntityAction";

    public override StaticString Path { get { return AuthenticationPath; } }

    [Order.Flow(Order.Control.Server)]
    public ulong EntityActionId { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public bool Refund { get; private set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // Unpack reads UInt64 and then Boolean, in this same sequence.
        writer.Write(this.EntityActionId);
        writer.Write(this.Refund);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.EntityActionId = reader.ReadUInt64();
        this.Refund = reader.ReadBoolean();
    }

    public override string ToString()
    {
        return string.Format("{0}; EntityActionId:{1}, Refund:{2}",
            base.ToString(), this.EntityActionId, this.Refund);
    }
}
