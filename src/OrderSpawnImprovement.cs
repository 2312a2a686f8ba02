/*
 * Requests building an improvement of a named definition on a target entity for an empire. One
 * constructor leaves the improvement GUID at GameEntityGUID.Zero and the other takes it
 * explicitly. Either way, Pack writes the target GUID, the name and the improvement GUID in that
 * order, and Unpack reads them back the same way.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnImprovement : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderSpawnImprovement");

    [Flow(Control.ClientAuthorized)]
    public StaticString ImprovementDefinitionName { get; set; }

    [Flow(Control.ClientAuthorized)]
    public GameEntityGUID TargetGUID { get; set; }

    [Flow(Control.ClientAuthorized)]
    public GameEntityGUID ImprovementGUID { get; set; }

    public OrderSpawnImprovement(int empireIndex, GameEntityGUID target, StaticString improvementDefinitionName) : base(empireIndex)
    {
        this.TargetGUID = target;
        this.ImprovementDefinitionName = improvementDefinitionName;
        // Setting Zero explicitly means Pack always has a defined improvement GUID to write when
        // the caller gives none.
        this.ImprovementGUID = GameEntityGUID.Zero;
    }

    public OrderSpawnImprovement(int empireIndex, GameEntityGUID target, StaticString improvementDefinitionName, GameEntityGUID improvementGUID) : base(empireIndex)
    {
        this.TargetGUID = target;
        this.ImprovementDefinitionName = improvementDefinitionName;
        this.ImprovementGUID = improvementGUID;
    }

    public override StaticString Path
    {
        get
        {
            return OrderSpawnImprovement.AuthenticationPath;
        }
    }

    /// <summary>
    /// All three properties have public setters, so code holding the order can replace them at any
    /// point before it is packed.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.TargetGUID);
        writer.Write((string)this.ImprovementDefinitionName);
        writer.Write((ulong)this.ImprovementGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.TargetGUID = reader.ReadUInt64();
        this.ImprovementDefinitionName = (StaticString)reader.ReadString();
        this.ImprovementGUID = reader.ReadUInt64();
    }

    public override string ToString()
    {
        // Fields are separated by semicolons here, whereas most orders in this set use commas
        // after the base text.
        return string.Format("{0}; ImprovementDefinitionName:{1}; TargetGUID:{2}; ImprovementGUID:{3}", new object[]
        {
            base.ToString(),
            this.ImprovementDefinitionName,
            this.TargetGUID,
            this.ImprovementGUID
        });
    }
}
