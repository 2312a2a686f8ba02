/*
 * Carries a quest by GUID, the step name and the index of the objective set chosen for that step.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Picks the objective set of a quest step's choice.
/// </summary>
public class OrderPrepareQuestChoice : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfInternalAffairs/OrderPrepareQuestChoice";

	public OrderPrepareQuestChoice()
	{
	}

	public OrderPrepareQuestChoice(int empireIndex, IGameEntity quest, StaticString stepName, int objectiveSetIndex)
		: base(empireIndex)
	{
		// Only the quest's GUID is kept, so the quest object must be non-null when the order is
		// built.
		this.QuestGUID = quest.GUID;
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
	}

	public override StaticString Path
	{
		get
		{
			return OrderPrepareQuestChoice.AuthenticationPath;
		}
	}

	public GameEntityGUID QuestGUID { get; set; }

	public StaticString StepName { get; set; }

	public int ObjectiveSetIndex { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.QuestGUID);
		// A null step name is written as an empty string. The GUID goes first and the index last.
		writer.Write((string)this.StepName ?? string.Empty);
		writer.Write(this.ObjectiveSetIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.QuestGUID = reader.ReadUInt64();
		this.StepName = reader.ReadString();
		this.ObjectiveSetIndex = reader.ReadInt32();
	}
}
