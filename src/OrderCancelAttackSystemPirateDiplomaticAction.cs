/*
 * Requests cancellation of a pirate attack-system diplomatic action, identified by the acting
 * empire's index and an action id, on behalf of an empire. It uses the parameterless Order
 * constructor and keeps its own EmpireIndex property. That index is written after the base data,
 * along with the action data and a settable cost.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderCancelAttackSystemPirateDiplomaticAction : Cyrotor.Unity.Game.Orders.Order
{
    public OrderCancelAttackSystemPirateDiplomaticAction(int empireIndex, int actionEmpireIndex, ulong actionId)
    {
        this.EmpireIndex = empireIndex;
        this.ActionEmpireIndex = actionEmpireIndex;
        this.ActionId = actionId;
    }

    public static StaticString AuthenticationPath = "GameClient/OrderCancelAttackSystemPirateDiplomaticAction";

    public override StaticString Path { get { return AuthenticationPath; } }

    /// <summary>
    /// Declared on this class and filled by the constructor, because the base constructor used here
    /// takes no empire index.
    /// </summary>
    [Order.Flow(Order.Control.Server)]
    public int EmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public int ActionEmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public ulong ActionId { get; private set; }

    /// <summary>
    /// The constructor does not set it, so it is 0 until assigned.
    /// </summary>
    [Order.Flow(Order.Control.Always)]
    public float Cost { get; set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // Unpack reads these back as Int32, Int32, UInt64 and Single, in this same sequence.
        writer.Write(this.EmpireIndex);
        writer.Write(this.ActionEmpireIndex);
        writer.Write(this.ActionId);
        writer.Write(this.Cost);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = reader.ReadInt32();
        this.ActionEmpireIndex = reader.ReadInt32();
        this.ActionId = reader.ReadUInt64();
        this.Cost = reader.ReadSingle();
    }
}
