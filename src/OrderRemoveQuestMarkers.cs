/*
 * Carries a list of quest marker GUIDs to remove, with an empire index. The array travels as a
 * length followed by one 8-byte value per GUID.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes quest markers.
/// </summary>
public class OrderRemoveQuestMarkers : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRemoveQuestMarkers";

	public OrderRemoveQuestMarkers(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRemoveQuestMarkers.AuthenticationPath;
		}
	}

	public GameEntityGUID[] GUIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// Length -1 stands for a null array and 0 for an empty one. Unpack turns -1 back into null
		// and skips the loop.
		writer.Write((this.GUIDs != null) ? this.GUIDs.Length : -1);
		for (int index = 0; this.GUIDs != null && index < this.GUIDs.Length; index++)
		{
			writer.Write((ulong)this.GUIDs[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		int gUIDsLength = reader.ReadInt32();
		// The new array is sized by the length just read, and the loop then reads exactly that
		// many GUIDs.
		this.GUIDs = (gUIDsLength >= 0) ? new GameEntityGUID[gUIDsLength] : null;
		for (int index = 0; index < gUIDsLength; index++)
		{
			this.GUIDs[index] = reader.ReadUInt64();
		}
	}
}
