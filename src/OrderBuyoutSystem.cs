/*
 * Requests that an empire buy out a colonized star system from its previous owner, optionally for
 * free and in a named resource. The public constructor pulls the system's GUID and the old owner's
 * index from the live objects. Pack and Unpack then move the GUID, owner index, cost, free flag
 * and resource name in one fixed sequence. Path reports OrderBuyoutConstruction's authentication
 * path rather than this class's own field.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;

public class OrderBuyoutSystem : Order
{
    /// <summary>
    /// Reads GUID and Index from the passed objects, so both colonizedStarSystem and oldOwner must
    /// be non-null.
    /// </summary>
    public OrderBuyoutSystem(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire oldOwner, StaticString resourceName, bool forFree = false)
        : base(empireIndex)
    {
        this.ColonizedStarSystemGUID = colonizedStarSystem.GUID;
        this.OldOwnerEmpireIndex = oldOwner.Index;
        this.Free = forFree;
        this.ResourceName = resourceName;
    }

    public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderBuyoutSystem";

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

    /// <summary>
    /// Neither constructor sets it, so it is 0 until assigned; it travels in the packed data either
    /// way.
    /// </summary>
    public float BuyoutCost { get; set; }

    public bool Free { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public int OldOwnerEmpireIndex { get; private set; }

    public StaticString ResourceName { get; private set; }

    public override StaticString Path { get { return OrderBuyoutConstruction.AuthenticationPath; } }

    /// <summary>
    /// Builds the order from raw values alone. Free is set to false and the resource is fixed to
    /// DepartmentOfTheTreasury.Resources.EmpireEmpirePoint.
    /// </summary>
    private OrderBuyoutSystem(int empireIndex, ulong colonizedStarSystem, int oldOwner)
        : base(empireIndex)
    {
        this.ColonizedStarSystemGUID = colonizedStarSystem;
        this.OldOwnerEmpireIndex = oldOwner;
        this.Free = false;
        this.ResourceName = DepartmentOfTheTreasury.Resources.EmpireEmpirePoint;
    }

    public override string ToString()
    {
        return string.Format("{0}; ColonizedStarSystemGUID:{1}, OldOwnerEmpireIndex:{2}, ResourceName:{3}, BuyoutCost:{4}",
            base.ToString(), this.ColonizedStarSystemGUID, this.OldOwnerEmpireIndex, this.ResourceName, this.BuyoutCost);
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // The write sequence here must mirror Unpack: GUID, owner index, cost, free flag, resource
        // name.
        writer.Write((UInt64)this.ColonizedStarSystemGUID);
        writer.Write(this.OldOwnerEmpireIndex);
        writer.Write(this.BuyoutCost);
        writer.Write(this.Free);
        writer.Write((string)this.ResourceName);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.ColonizedStarSystemGUID = reader.ReadUInt64();
        this.OldOwnerEmpireIndex = reader.ReadInt32();
        this.BuyoutCost = reader.ReadSingle();
        this.Free = reader.ReadBoolean();
        this.ResourceName = reader.ReadString();
    }
}
