/*
 * Requests that one empire cancel its faction pact with a target empire. The initiator is the base
 * order's empire index, and only the target index is added to the packed data.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCancelFactionPact : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfForeignAffairs/OrderCancelFactionPact";

    public OrderCancelFactionPact(int initiatorIndex, int targetEmpireIndex) : base(initiatorIndex)
    {
        this.TargetEmpireIndex = targetEmpireIndex;
    }

    public override StaticString Path { get { return AuthenticationPath; } }

    /// <summary>
    /// A read-only view of the base EmpireIndex. It has no storage of its own and is not packed by
    /// this class.
    /// </summary>
    public int InitiatorEmpireIndex { get { return this.EmpireIndex; } }

    public int TargetEmpireIndex { get; private set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // Mirrored by the single ReadInt32 in Unpack.
        writer.Write(this.TargetEmpireIndex);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.TargetEmpireIndex = reader.ReadInt32();
    }

    public override string ToString()
    {
        return string.Format("{0}; TargetEmpireIndex:{1}", base.ToString(), this.TargetEmpireIndex);
    }
}
