/*
 * Holds the asking empire's index, a minor empire index and the QuestAvailable flag. All three are
 * packed after the base data in that order, so the flag's current value goes along whichever way
 * the order is sent.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Asks whether a minor empire has a quest for a major empire; the server answers in QuestAvailable.
/// </summary>
public class OrderCheckIfMinorQuestAvailable : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCheckIfMinorQuestAvailable";

	/// <summary>
	/// This constructor leaves MinorEmpireIndex at 0 and QuestAvailable false until they are set or
	/// unpacked.
	/// </summary>
	public OrderCheckIfMinorQuestAvailable(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderCheckIfMinorQuestAvailable(int empireIndex, int minorEmpireIndex)
	{
		this.EmpireIndex = empireIndex;
		this.MinorEmpireIndex = minorEmpireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCheckIfMinorQuestAvailable.AuthenticationPath;
		}
	}

	public int MinorEmpireIndex { get; set; }

	public bool QuestAvailable { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.MinorEmpireIndex);
		writer.Write(this.QuestAvailable);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.MinorEmpireIndex = reader.ReadInt32();
		this.QuestAvailable = reader.ReadBoolean();
	}
}
