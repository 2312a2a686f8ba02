/*
 * Requests that an empire cancel a research entry identified by a construction GUID. Pack adds
 * only that GUID after the base data, and Unpack reads it back as UInt64.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCancelResearch : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfScience/OrderCancelResearch";

    public OrderCancelResearch(int empireIndex, GameEntityGUID constructionGameEntityGuid) : base(empireIndex)
    {
        this.ConstructionGameEntityGUID = constructionGameEntityGuid;
    }

    public override StaticString Path { get { return OrderCancelResearch.AuthenticationPath; } }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // A single 64-bit value, matched by the single ReadUInt64 in Unpack.
        writer.Write((UInt64)this.ConstructionGameEntityGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.ConstructionGameEntityGUID = reader.ReadUInt64();
    }

    public override string ToString()
    {
        return string.Format("{0}; ConstructionGameEntityGUID:{1}", base.ToString(), this.ConstructionGameEntityGUID);
    }
}
