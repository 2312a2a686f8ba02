/*
 * Order that carries a set of quest GUIDs together with a list of quest instructions of different
 * concrete types. The constructor keeps only the quests' GUIDs and copies the instructions into an
 * array. For each instruction, Pack writes the GUID count and GUIDs, the instruction's full type
 * name, and then whatever that instruction packs itself. Unpack reads the name, recreates an
 * instance of that type and lets it unpack its own data.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using Cyrotor;
using Cyrotor.Unity.Game.Orders;

#endregion

public class OrderUpdateQuests : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderUpdateQuests";

    public OrderUpdateQuests(Quest[] quests, IEnumerable<QuestInstruction> questInstructions)
    {
        Game.AssertNotNull(quests);
        Game.AssertNotNull(questInstructions);

        this.QuestGUIDs = new GameEntityGUID[quests.Length];
        for (int i = 0; i < quests.Length; i++)
        {
            this.QuestGUIDs[i] = quests[i].GUID;
        }
        // ToArray takes a snapshot, so later changes to the source sequence do not reach the
        // order.
        this.QuestInstructions = questInstructions.ToArray();
    }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Flow(Order.Control.All)]
    public GameEntityGUID[] QuestGUIDs { get; set; }

    [Flow(Order.Control.All)]
    public QuestInstruction[] QuestInstructions { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.QuestGUIDs.Length);
        for (int i = 0; i < this.QuestGUIDs.Length; i++)
        {
            writer.Write((ulong)this.QuestGUIDs[i]);
        }

        if (this.QuestInstructions != null)
        {
            writer.Write(this.QuestInstructions.Length);
            for (int i = 0; i < this.QuestInstructions.Length; i++)
            {
                QuestInstruction questInstruction = this.QuestInstructions[i];
                // The full type name precedes each instruction so the reader knows which subclass
                // to create before reading its fields.
                string typeFull = questInstruction.GetType().FullName;
                writer.Write(typeFull);
                questInstruction.Pack(writer);
            }
        }
        else
        {
            // A null instruction array is written as count 0 and comes back from Unpack as an
            // empty array.
            writer.Write(0);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        int questCount = reader.ReadInt32();
        this.QuestGUIDs = new GameEntityGUID[questCount];
        for (int i = 0; i < this.QuestGUIDs.Length; i++)
        {
            this.QuestGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }

        int questInstructionsCount = reader.ReadInt32();
        List<QuestInstruction> questInstructions = new List<QuestInstruction>();
        for (int i = 0; i < questInstructionsCount; i++)
        {
            string typeFull = reader.ReadString();

            try
            {
                var type = Type.GetType(typeFull);
                // Only concrete types deriving from QuestInstruction are instantiated; a name that
                // does not resolve or fails these checks adds nothing to the list.
                if (type != null && !type.IsAbstract && typeof(QuestInstruction).IsAssignableFrom(type))
                {
                    // GetUninitializedObject creates the instance without running any constructor,
                    // so the instruction's own Unpack must set every field it relies on.
                    QuestInstruction questInstruction = FormatterServices.GetUninitializedObject(type) as QuestInstruction;
                    if (questInstruction != null)
                    {
                        questInstruction.Unpack(reader);
                        questInstructions.Add(questInstruction);
                    }
                }
            }
            catch (Exception e)
            {
                // The message is logged and the original exception rethrown, so a failure still
                // aborts Unpack.
                Diagnostics.Log(e.Message);

                throw;
            }
        }

        this.QuestInstructions = questInstructions.ToArray();
    }
}
