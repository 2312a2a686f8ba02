/*
 * Order sending a mood message from one empire to a target empire. Pack writes the target index
 * and then the message id string after the base data, and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderMoodMessage : Order
{
	/// <summary>
	/// This overload leaves TargetEmpireIndex at 0 and MoodMessageID unassigned; because the
	/// setters are private, only Unpack can fill them afterwards.
	/// </summary>
	public OrderMoodMessage(int empireIndex) : base(empireIndex)
	{
	}

	public OrderMoodMessage(int empireIndex, int targetEmpireIndex, string moodMessageID) : base(empireIndex)
	{
		this.TargetEmpireIndex = targetEmpireIndex;
		this.MoodMessageID = moodMessageID;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderMoodMessage.AuthenticationPath;
		}
	}

	public int TargetEmpireIndex { get; private set; }

	public string MoodMessageID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TargetEmpireIndex);
		// Written as a length-prefixed string, which ReadString in Unpack expects.
		writer.Write(this.MoodMessageID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TargetEmpireIndex = reader.ReadInt32();
		this.MoodMessageID = reader.ReadString();
	}

	public override string ToString()
	{
		return string.Format("{0}; MoodMessageID:{1}, TargetEmpireIndex:{2}", base.ToString(), this.MoodMessageID, this.TargetEmpireIndex);
	}

	public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfForeignAffairs/OrderMoodMessage";
}
