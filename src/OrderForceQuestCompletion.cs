/*
 * Order to force completion of one quest instance, with an optional winning empire and a flag for
 * marker removal. The three values follow the base fields in the order id, winner, flag, and
 * Unpack reads them in that same sequence.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderForceQuestCompletion : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Defaults are winner index -1 and removeMarkers true, so new OrderForceQuestCompletion(42)
	/// packs 42, -1, true.
	/// </summary>
	public OrderForceQuestCompletion(ulong questInstanceID, int winnerEmpireIndex = -1, bool removeMarkers = true)
	{
		this.QuestInstanceID = questInstanceID;
		this.WinnerEmpireIndex = winnerEmpireIndex;
		this.RemoveMarkers = removeMarkers;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderForceQuestCompletion.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public ulong QuestInstanceID { get; set; }

	/// <summary>
	/// Unlike the other two properties this one carries no Flow attribute, yet Pack and Unpack
	/// still serialize it.
	/// </summary>
	public int WinnerEmpireIndex { get; set; }

	[Order.Flow(Order.Control.Client)]
	public bool RemoveMarkers { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.QuestInstanceID);
		writer.Write(this.WinnerEmpireIndex);
		writer.Write(this.RemoveMarkers);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.QuestInstanceID = reader.ReadUInt64();
		this.WinnerEmpireIndex = reader.ReadInt32();
		this.RemoveMarkers = reader.ReadBoolean();
	}

	public static Cyrotor.StaticString AuthenticationPath = "GameServer/OrderForceQuestCompletion";
}
