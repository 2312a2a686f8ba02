/*
 * Requests that an empire buy out a technology identified by a GUID, optionally for free and in a
 * named resource. Three constructors set the GUID, the free flag and the resource. Pack and Unpack
 * move the GUID, cost, free flag and resource name in one fixed sequence. Path reports
 * OrderBuyoutConstruction's authentication path.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;

public class OrderBuyoutTechnology : Order
{
    public OrderBuyoutTechnology(int empireIndex, ulong constructionGUID, StaticString resourceName, bool forFree = false)
        : base(empireIndex)
    {
        this.ConstructionGameEntityGUID = constructionGUID;
        this.Free = forFree;
        this.ResourceName = resourceName;
    }

    public static StaticString AuthenticationPath = "DepartmentOfScience/OrderBuyoutTechnology";

    public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

    /// <summary>
    /// No constructor sets it, so it is 0 until assigned, yet it is always packed.
    /// </summary>
    public float BuyoutCost { get; set; }

    public bool Free { get; private set; }

    public StaticString ResourceName { get; private set; }

    public override StaticString Path { get { return OrderBuyoutConstruction.AuthenticationPath; } }

    /// <summary>
    /// Sets Free to false and the resource to the literal name "EmpireEmpirePoint" rather than
    /// taking them from the caller.
    /// </summary>
    public OrderBuyoutTechnology(int empireIndex, ulong constructionGUID) : base(empireIndex)
    {
        this.ConstructionGameEntityGUID = constructionGUID;
        this.Free = false;
        this.ResourceName = "EmpireEmpirePoint";
    }

    /// <summary>
    /// Converts the plain string to StaticString and forwards to the public constructor with Free
    /// false.
    /// </summary>
    private OrderBuyoutTechnology(int empireIndex, ulong constructionGUID, string resourceName) : this(empireIndex, constructionGUID, (StaticString)resourceName, false)
    { }

    public override string ToString()
    {
        return string.Format("{0}, ConstructionGameEntityGUID:{1}, ResourceName:{2}, BuyoutCost:{3}",
            base.ToString(), this.ConstructionGameEntityGUID, this.ResourceName, this.BuyoutCost);
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // Unpack reads these back as UInt64, Single, Boolean and String, in this same sequence.
        writer.Write((UInt64)this.ConstructionGameEntityGUID);
        writer.Write(this.BuyoutCost);
        writer.Write(this.Free);
        writer.Write((string)this.ResourceName);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.ConstructionGameEntityGUID = reader.ReadUInt64();
        this.BuyoutCost = reader.ReadSingle();
        this.Free = reader.ReadBoolean();
        this.ResourceName = reader.ReadString();
    }
}
