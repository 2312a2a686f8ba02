/*
 * Carries quest markers to add for a set of empires: a quest instance ID, the GUIDs of bound
 * targets and of the markers themselves, a step name, a marker type and whether the marker reveals
 * its location. Pack writes three count-prefixed arrays interleaved with the scalar fields, and
 * Unpack reads them in the same sequence, so any change to field order must be made on both sides
 * at once.
 */
using System.Collections.Generic;
using Cyrotor;

public class OrderAddQuestMarkers : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderAddQuestMarkers";

	public OrderAddQuestMarkers(int[] empireIndexes, GameEntityGUID questInstanceId, GameEntityGUID[] boundTargetGuids, GameEntityGUID[] markerGuids, StaticString stepName, StaticString markerType, bool revealsLocation)
	{
		this.EmpireIndexes = empireIndexes;
		// The GUID is converted to ulong once here, so QuestInstanceID is later written and read
		// directly as an 8-byte value with no further casts.
		this.QuestInstanceID = (ulong)questInstanceId;
		this.BoundTargetGUIDs = boundTargetGuids;
		this.MarkerGUIDs = markerGuids;
		this.StepName = stepName;
		this.MarkerType = markerType;
		this.RevealsLocation = revealsLocation;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddQuestMarkers.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Disallowed)]
	public int[] EmpireIndexes { get; set; }

	[Order.Flow(Order.Control.Disallowed)]
	public ulong QuestInstanceID { get; set; }

	[Order.Flow(Order.Control.Disallowed)]
	public GameEntityGUID[] BoundTargetGUIDs { get; set; }

	[Order.Flow(Order.Control.Disallowed)]
	public GameEntityGUID[] MarkerGUIDs { get; set; }

	[Order.Flow(Order.Control.Disallowed)]
	public StaticString StepName { get; set; }

	[Order.Flow(Order.Control.Disallowed)]
	public StaticString MarkerType { get; set; }

	[Order.Flow(Order.Control.Disallowed)]
	public bool RevealsLocation { get; set; }

	public override void Pack(global::System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		// EmpireIndexes, BoundTargetGUIDs and MarkerGUIDs must all be non-null, since each one's
		// Length is read; empty arrays write just a zero count.
		writer.Write(this.EmpireIndexes.Length);
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			writer.Write(this.EmpireIndexes[i]);
		}
		// The quest ID sits between the empire list and the target list; moving it would shift
		// every later field when reading.
		writer.Write(this.QuestInstanceID);
		writer.Write(this.BoundTargetGUIDs.Length);
		for (int j = 0; j < this.BoundTargetGUIDs.Length; j++)
		{
			// Each GUID is cast to ulong before writing, so it takes 8 bytes and matches the
			// ReadUInt64 calls in Unpack.
			writer.Write((ulong)this.BoundTargetGUIDs[j]);
		}
		writer.Write(this.MarkerGUIDs.Length);
		for (int k = 0; k < this.MarkerGUIDs.Length; k++)
		{
			writer.Write((ulong)this.MarkerGUIDs[k]);
		}
		writer.Write(this.StepName);
		writer.Write(this.MarkerType);
		writer.Write(this.RevealsLocation);
	}

	public override void Unpack(global::System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		// The variable listCount is reused for every list count. Each count must be read immediately
		// before its own list.
		int listCount = reader.ReadInt32();
		List<int> empireIndexes = new List<int>();
		for (int i = 0; i < listCount; i++)
		{
			empireIndexes.Add(reader.ReadInt32());
		}
		this.EmpireIndexes = empireIndexes.ToArray();
		this.QuestInstanceID = reader.ReadUInt64();
		listCount = reader.ReadInt32();
		List<GameEntityGUID> boundTargetGUIDs = new List<GameEntityGUID>();
		for (int j = 0; j < listCount; j++)
		{
			boundTargetGUIDs.Add(reader.ReadUInt64());
		}
		this.BoundTargetGUIDs = boundTargetGUIDs.ToArray();
		listCount = reader.ReadInt32();
		List<GameEntityGUID> markerGUIDs = new List<GameEntityGUID>();
		for (int k = 0; k < listCount; k++)
		{
			markerGUIDs.Add(reader.ReadUInt64());
		}
		this.MarkerGUIDs = markerGUIDs.ToArray();
		// The two names and the flag come after all three lists, in the same order Pack wrote
		// them.
		this.StepName = reader.ReadString();
		this.MarkerType = reader.ReadString();
		this.RevealsLocation = reader.ReadBoolean();
	}
}
