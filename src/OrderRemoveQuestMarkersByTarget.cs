/*
 * Carries the GUIDs of the target entities whose quest markers are to be removed, plus an empire
 * index written after the base order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes the quest markers placed on the given targets.
/// </summary>
public class OrderRemoveQuestMarkersByTarget : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRemoveQuestMarkersByTarget";

	public OrderRemoveQuestMarkersByTarget(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRemoveQuestMarkersByTarget.AuthenticationPath;
		}
	}

	public GameEntityGUID[] TargetGUIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// -1 marks a null array, so it round-trips as null rather than empty. Three targets give
		// 3, then 24 bytes of GUIDs.
		writer.Write((this.TargetGUIDs != null) ? this.TargetGUIDs.Length : -1);
		for (int index = 0; this.TargetGUIDs != null && index < this.TargetGUIDs.Length; index++)
		{
			writer.Write((ulong)this.TargetGUIDs[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		int targetGUIDsLength = reader.ReadInt32();
		this.TargetGUIDs = (targetGUIDsLength >= 0) ? new GameEntityGUID[targetGUIDsLength] : null;
		// The loop runs zero times for both -1 and 0, leaving null or an empty array respectively.
		for (int index = 0; index < targetGUIDsLength; index++)
		{
			this.TargetGUIDs[index] = reader.ReadUInt64();
		}
	}
}
