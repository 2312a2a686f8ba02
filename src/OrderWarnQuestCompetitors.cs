/*
 * Carries a warning to quest competitors. After the base order's data, Pack writes EmpireIndex,
 * the quest instance id, the competitor index list and the turns left, and Unpack reads them back
 * in that order. The list is written as its length first, with -1 for null.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Warns the empires competing for a quest of the turns left.
/// </summary>
public class OrderWarnQuestCompetitors : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderWarnQuestCompetitors";

	public OrderWarnQuestCompetitors(int empireIndex)
	{
		// Kept in this class's own property, which Pack writes right after the base order's data.
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderWarnQuestCompetitors.AuthenticationPath;
		}
	}

	public ulong QuestInstanceId { get; set; }

	public int[] EmpireIndexes { get; set; }

	public int RemainingTurns { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.QuestInstanceId);
		writer.Write((this.EmpireIndexes != null) ? this.EmpireIndexes.Length : -1);
		for (int index = 0; this.EmpireIndexes != null && index < this.EmpireIndexes.Length; index++)
		{
			writer.Write(this.EmpireIndexes[index]);
		}
		writer.Write(this.RemainingTurns);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.QuestInstanceId = reader.ReadUInt64();
		int empireIndexesLength = reader.ReadInt32();
		// A length of -1 gives back a null list; a length of 0 gives an empty one.
		this.EmpireIndexes = (empireIndexesLength >= 0) ? new int[empireIndexesLength] : null;
		for (int index = 0; index < empireIndexesLength; index++)
		{
			this.EmpireIndexes[index] = reader.ReadInt32();
		}
		this.RemainingTurns = reader.ReadInt32();
	}
}
