using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// This order sets relations to any minor empire
/// </summary>
public class OrderSetMinorRelationPoints : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfForeignAffairs/OrderSetMinorRelationPoints");

    [Flow(Control.ClientRequested)]
    public int MinorEmpireIndex { get; private set; }
    [Flow(Control.ClientRequested)]
    public float RelationPoints { get; private set; }

    /// <summary>
    /// Instance constructor
    /// </summary>
    /// <param name="empireIndex">The empire index of the empire where we're applying "Set Relations" order.</param>
    /// <param name="minorEmpireIndex">The index of the minor empire.</param>
    /// <param name="relationPoints">The relation point you want to set with the minor empire.</param>
    public OrderSetMinorRelationPoints(int empireIndex, int minorEmpireIndex, float relationPoints) : base(empireIndex)
    {
        this.MinorEmpireIndex = minorEmpireIndex;
        this.RelationPoints = relationPoints;
    }

    public override StaticString Path
    {
        get { return OrderSetMinorRelationPoints.AuthenticationPath; }
    }

    /// <summary>
    /// The field order here must match Unpack: an int index first, then a four-byte float.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.MinorEmpireIndex);
        // The float is written as its raw four bytes, so the receiver gets exactly the value that
        // was set.
        writer.Write(this.RelationPoints);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.MinorEmpireIndex = reader.ReadInt32();
        this.RelationPoints = reader.ReadSingle();
    }

    public override string ToString()
    {
        return string.Format("{0}; MinorEmpireIndex:{1}, RelationPoints:{2}", base.ToString(), this.MinorEmpireIndex, this.RelationPoints);
    }
}
