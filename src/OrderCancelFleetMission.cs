/*
 * Requests cancellation of a fleet mission by GUID through the parameterless Order constructor.
 * Only the GUID is packed after the base data.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;

public class OrderCancelFleetMission : Cyrotor.Unity.Game.Orders.Order
{
    public OrderCancelFleetMission(GameEntityGUID missionGUID)
    {
        this.MissionGUID = missionGUID;
    }

    public static StaticString AuthenticationPath = "GameServer/OrderCancelFleetMission";

    public override StaticString Path { get { return AuthenticationPath; } }

    /// <summary>
    /// Unlike most order fields, the setter is public, so the GUID can change after construction
    /// and before packing.
    /// </summary>
    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID MissionGUID { get; set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.MissionGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.MissionGUID = reader.ReadUInt64();
    }
}
