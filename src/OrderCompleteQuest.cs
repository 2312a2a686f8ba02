/*
 * Carries a quest instance ID, two arrays (quest GUIDs and quest states, each with its own
 * length), a marker flag and a turn number, serialized after the base data and this class's own
 * empire index. Each array is length-prefixed, with -1 marking null, so a null array and an empty
 * one stay distinct after a round trip.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Completes the quests of a quest instance, with their final states.
/// </summary>
public class OrderCompleteQuest : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCompleteQuest";

	public OrderCompleteQuest(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	/// <summary>
	/// This constructor sets -1 as the empire index and leaves Turn at 0.
	/// </summary>
	public OrderCompleteQuest(ulong questInstanceID, GameEntityGUID[] questGUIDs, QuestState[] questStates, bool removeMarkers)
	{
		this.EmpireIndex = -1;
		this.QuestInstanceID = questInstanceID;
		this.QuestGUIDs = questGUIDs;
		this.QuestStates = questStates;
		this.RemoveMarkers = removeMarkers;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCompleteQuest.AuthenticationPath;
		}
	}

	public ulong QuestInstanceID { get; set; }

	public GameEntityGUID[] QuestGUIDs { get; set; }

	public QuestState[] QuestStates { get; set; }

	public bool RemoveMarkers { get; set; }

	public int Turn { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.QuestInstanceID);
		// For example, two GUIDs write 2 and then two 64-bit values; a null array writes only -1,
		// and the loop body does not run.
		writer.Write((this.QuestGUIDs != null) ? this.QuestGUIDs.Length : -1);
		for (int index = 0; this.QuestGUIDs != null && index < this.QuestGUIDs.Length; index++)
		{
			writer.Write((ulong)this.QuestGUIDs[index]);
		}
		writer.Write((this.QuestStates != null) ? this.QuestStates.Length : -1);
		for (int index = 0; this.QuestStates != null && index < this.QuestStates.Length; index++)
		{
			writer.Write((int)this.QuestStates[index]);
		}
		writer.Write(this.RemoveMarkers);
		writer.Write(this.Turn);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.QuestInstanceID = reader.ReadUInt64();
		int questGUIDsLength = reader.ReadInt32();
		// Any negative length yields null, and the loop does nothing for it; a non-negative length
		// allocates exactly that many slots.
		this.QuestGUIDs = (questGUIDsLength >= 0) ? new GameEntityGUID[questGUIDsLength] : null;
		for (int index = 0; index < questGUIDsLength; index++)
		{
			this.QuestGUIDs[index] = reader.ReadUInt64();
		}
		int questStatesLength = reader.ReadInt32();
		// The states are cast from integers without range checks, so both ends must share the
		// enum's numbering.
		this.QuestStates = (questStatesLength >= 0) ? new QuestState[questStatesLength] : null;
		for (int index = 0; index < questStatesLength; index++)
		{
			this.QuestStates[index] = (QuestState)reader.ReadInt32();
		}
		this.RemoveMarkers = reader.ReadBoolean();
		this.Turn = reader.ReadInt32();
	}
}
