/*
 * Starts an automated delivery action that moves a fleet toward a destination system. It builds on
 * OrderEntityAction, passing the base constructor the action definition reference and the fleet
 * GUID. The only data it adds is the destination GUID, which Pack writes after the base payload
 * and Unpack reads back from the same position.
 */
using System;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderStartAutomatedFleetAction : OrderEntityAction
{
    public OrderStartAutomatedFleetAction(int empireIndex, GameEntityGUID fleetGUID, GameEntityGUID destinationSystemGUID)
        : base(empireIndex, AutomatedDeliveryFleetActionDefinition.ActionDefinitionReference, fleetGUID)
    {
        this.DestinationSystemGUID = destinationSystemGUID;
    }

    public static StaticString AuthenticationPath = "DeparmentOfLabour/OrderStartAutomatedFleetAction";

    public override StaticString Path { get { return OrderStartAutomatedFleetAction.AuthenticationPath; } }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Any)]
    public GameEntityGUID DestinationSystemGUID { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((UInt64)this.DestinationSystemGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.DestinationSystemGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
