/*
 * Requests that an empire buy out a construction in a given context, possibly for free and paid in
 * a named resource. The order carries both GUIDs, the cost, the free flag and the resource name.
 * Pack and Unpack move them in one fixed sequence, with the construction GUID ahead of the context
 * GUID despite the constructor's argument order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

public class OrderBuyoutConstruction : Order
{
    public OrderBuyoutConstruction(int empireIndex, GameEntityGUID systemGUID, GameEntityGUID constructionGUID, StaticString resourceName, bool forFree = false)
        : base(empireIndex)
    {
        this.ConstructionGameEntityGUID = constructionGUID;
        this.ContextGUID = systemGUID;
        this.Free = forFree;
        this.ResourceName = resourceName;
    }

    public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderBuyoutConstruction";

    public GameEntityGUID ContextGUID { get; private set; }

    public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

    /// <summary>
    /// Publicly settable and not set by any constructor, so it is 0 until assigned. It is still
    /// packed and unpacked with the other fields.
    /// </summary>
    public float BuyoutCost { get; set; }

    public bool Free { get; private set; }

    public StaticString ResourceName { get; private set; }

    public override StaticString Path { get { return AuthenticationPath; } }

    /// <summary>
    /// Takes raw ulong and string values and forwards them, through their conversions to
    /// GameEntityGUID and StaticString, to the public constructor with Free set to false.
    /// </summary>
    private OrderBuyoutConstruction(int empireIndex, ulong systemGUID, ulong constructionGUID, string resourceName) : this(empireIndex, systemGUID, constructionGUID, resourceName, false)
    { }

    public override string ToString()
    {
        return string.Format("{0}; ContextGUID:{1}, ConstructionGameEntityGUID:{2}, ResourceName:{3}, BuyoutCost:{4}",
            base.ToString(), this.ContextGUID, this.ConstructionGameEntityGUID, this.ResourceName, this.BuyoutCost);
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // The construction GUID comes before the context GUID, and Unpack reads them in that same
        // sequence, so swapping either side alone would exchange the two values.
        writer.Write((UInt64)this.ConstructionGameEntityGUID);
        writer.Write((UInt64)this.ContextGUID);
        writer.Write(this.BuyoutCost);
        writer.Write(this.Free);
        writer.Write((string)this.ResourceName);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.ConstructionGameEntityGUID = reader.ReadUInt64();
        this.ContextGUID = reader.ReadUInt64();
        this.BuyoutCost = reader.ReadSingle();
        this.Free = reader.ReadBoolean();
        this.ResourceName = reader.ReadString();
    }
}
