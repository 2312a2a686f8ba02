using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes what a finished quest left behind: its effects and markers.
/// </summary>
public class OrderCleanupQuest : Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderCleanupQuest";

	public OrderCleanupQuest(int empireIndex) : base(empireIndex)
	{
	}

	public OrderCleanupQuest(ulong questInstanceID) : base(-1)
	{
		this.QuestInstanceID = questInstanceID;
	}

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
		writer.Write(this.QuestInstanceID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.QuestInstanceID = reader.ReadUInt64();
	}
}
