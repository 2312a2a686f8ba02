/*
 * Order carrying what a quest start needs: a definition name, the empire indexes and quest GUIDs,
 * a GUI element name, an instance ID, a context GUID and a turn. It sets EmpireIndex only on
 * itself, not through the base constructor, and packs that index right after the base data. Both
 * arrays use -1 for null.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Begins a quest for one or more empires.
/// </summary>
public class OrderBeginQuest : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderBeginQuest";

	public OrderBeginQuest(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderBeginQuest.AuthenticationPath;
		}
	}

	public int[] EmpireIndexes { get; set; }

	public GameEntityGUID[] QuestGUIDs { get; set; }

	public StaticString QuestDefinition { get; set; }

	public StaticString GuiElementName { get; set; }

	public ulong QuestInstanceID { get; set; }

	public GameEntityGUID ContextGUID { get; set; }

	public int Turn { get; set; }

	public QuestInstruction[] QuestInstructions { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// -1 marks a null array and 0 an empty one. For example, empires 0 and 3 are written as 2,
		// 0, 3.
		writer.Write((this.EmpireIndexes != null) ? this.EmpireIndexes.Length : -1);
		for (int index = 0; this.EmpireIndexes != null && index < this.EmpireIndexes.Length; index++)
		{
			writer.Write(this.EmpireIndexes[index]);
		}
		writer.Write((this.QuestGUIDs != null) ? this.QuestGUIDs.Length : -1);
		for (int index = 0; this.QuestGUIDs != null && index < this.QuestGUIDs.Length; index++)
		{
			writer.Write((ulong)this.QuestGUIDs[index]);
		}
		// Null or empty names are written as empty strings.
		writer.Write(StaticString.IsNullOrEmpty(this.QuestDefinition) ? string.Empty : this.QuestDefinition.ToString());
		writer.Write(StaticString.IsNullOrEmpty(this.GuiElementName) ? string.Empty : this.GuiElementName.ToString());
		writer.Write(this.QuestInstanceID);
		writer.Write((ulong)this.ContextGUID);
		writer.Write(this.Turn);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		int empireIndexesLength = reader.ReadInt32();
		// A negative length yields a null array and skips the loop, which restores the null that
		// Pack wrote.
		this.EmpireIndexes = (empireIndexesLength >= 0) ? new int[empireIndexesLength] : null;
		for (int index = 0; index < empireIndexesLength; index++)
		{
			this.EmpireIndexes[index] = reader.ReadInt32();
		}
		int questGUIDsLength = reader.ReadInt32();
		// Same null-or-array rule for the quest GUIDs.
		this.QuestGUIDs = (questGUIDsLength >= 0) ? new GameEntityGUID[questGUIDsLength] : null;
		for (int index = 0; index < questGUIDsLength; index++)
		{
			this.QuestGUIDs[index] = reader.ReadUInt64();
		}
		// The two names, then the instance ID, context and turn, follow in Pack's order.
		this.QuestDefinition = reader.ReadString();
		this.GuiElementName = reader.ReadString();
		this.QuestInstanceID = reader.ReadUInt64();
		this.ContextGUID = reader.ReadUInt64();
		this.Turn = reader.ReadInt32();
	}
}
