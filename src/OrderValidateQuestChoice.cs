/*
 * Order naming one quest by GUID and the step chosen in it, sent for an empire. Pack writes the
 * GUID as a ulong and the step name as a string after the base fields, and Unpack reads them in
 * that order.
 */
#region Using Directives

using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game.Orders;

#endregion

public class OrderValidateQuestChoice : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfInternalAffairs/OrderValidateQuestChoice";

    public OrderValidateQuestChoice(int empireIndex, Quest quest, StaticString stepName)
        : base(empireIndex)
    {
        Game.AssertNotNull(quest);
        Game.AssertNotNull(stepName);

        this.QuestGUID = quest.GUID;
        this.StepName = stepName;
    }

    /// <summary>
    /// Takes raw values; the string becomes a StaticString on assignment and the ulong is cast to a
    /// GUID.
    /// </summary>
    private OrderValidateQuestChoice(int empireIndex, ulong questGuid, string stepName)
        : base(empireIndex)
    {
        this.QuestGUID = (GameEntityGUID)questGuid;
        this.StepName = stepName;
    }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Flow(Order.Control.Client)]
    public GameEntityGUID QuestGUID { get; set; }

    [Flow(Order.Control.Client)]
    public StaticString StepName { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.QuestGUID);
        // The explicit conversion to string lets BinaryWriter write the step name; Unpack relies
        // on the conversion from string back to StaticString.
        writer.Write((string)this.StepName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.QuestGUID = (GameEntityGUID)reader.ReadUInt64();
        this.StepName = reader.ReadString();
    }
}
