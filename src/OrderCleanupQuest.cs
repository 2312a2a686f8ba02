/*
 * Identifies a quest instance by a 64-bit ID and serializes it after the base data and this
 * class's own empire index.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes what a finished quest left behind: its effects and markers.
/// </summary>
public class OrderCleanupQuest : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderCleanupQuest";

	public OrderCleanupQuest(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderCleanupQuest(ulong questInstanceID)
	{
		// An order built from a quest instance ID alone carries -1 as its empire index.
		this.EmpireIndex = -1;
		this.QuestInstanceID = questInstanceID;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCleanupQuest.AuthenticationPath;
		}
	}

	public ulong QuestInstanceID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// The ID is written as a raw unsigned 64-bit value and read back with ReadUInt64, so its
		// full range round-trips.
		writer.Write(this.QuestInstanceID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.QuestInstanceID = reader.ReadUInt64();
	}
}
