/*
 * Requests that an empire cancel a construction in a given context, identified by two GUIDs. Both
 * public constructors do the same assignment, one from GameEntityGUID values and one from raw
 * ulongs. Pack and Unpack move the construction GUID ahead of the context GUID, the reverse of the
 * constructor's argument order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;

public class OrderCancelConstruction : Order
{
    public OrderCancelConstruction(int empireIndex, GameEntityGUID contextGUID, GameEntityGUID constructionGUID)
        : base(empireIndex)
    {
        this.ConstructionGameEntityGUID = constructionGUID;
        this.ContextGUID = contextGUID;
    }

    public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderCancelConstruction";

    public GameEntityGUID ContextGUID { get; private set; }

    public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

    public override StaticString Path { get { return AuthenticationPath; } }

    /// <summary>
    /// Relies on the conversion from ulong to GameEntityGUID and is otherwise identical to the
    /// other constructor.
    /// </summary>
    public OrderCancelConstruction(int empireIndex, ulong contextGUID, ulong constructionGUID)
        : base(empireIndex)
    {
        this.ConstructionGameEntityGUID = constructionGUID;
        this.ContextGUID = contextGUID;
    }

    public override string ToString()
    {
        return string.Format("{0}; ContextGUID:{1}, ConstructionGameEntityGUID:{2}",
            base.ToString(), this.ContextGUID, this.ConstructionGameEntityGUID);
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // Unpack reads the construction GUID first and then the context GUID, so swapping either
        // side alone would exchange the two values.
        writer.Write((UInt64)this.ConstructionGameEntityGUID);
        writer.Write((UInt64)this.ContextGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.ConstructionGameEntityGUID = reader.ReadUInt64();
        this.ContextGUID = reader.ReadUInt64();
    }
}
