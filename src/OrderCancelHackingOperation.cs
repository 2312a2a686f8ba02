/*
 * Requests cancellation of a hacking operation by GUID, packing only that GUID after the base
 * data.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCancelHackingOperation : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameClient/OrderCancelHackingOperation";

    public OrderCancelHackingOperation(GameEntityGUID operationGUID)
    {
        this.OperationGUID = operationGUID;
    }

    /// <summary>
    /// Accepts the id as a float, truncates it toward zero when casting to ulong, and wraps the
    /// result in a GameEntityGUID. For example, 42.9f becomes 42.
    /// </summary>
    public OrderCancelHackingOperation(float operationGUID)
    {
        this.OperationGUID = new GameEntityGUID((ulong)operationGUID);
    }

    public override StaticString Path { get { return AuthenticationPath; } }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID OperationGUID { get; private set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // Unpack reads this back with ReadUInt64.
        writer.Write((UInt64)this.OperationGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.OperationGUID = reader.ReadUInt64();
    }

    public override string ToString()
    {
        return string.Format("{0}; OperationGUID:{1}", base.ToString(), this.OperationGUID);
    }
}
