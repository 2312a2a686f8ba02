/*
 * Carries an empire's response to a contextual diplomatic exchange: the exchange GUID, the current
 * term and choice names, a validate flag and an optional mood message. Pack writes these after the
 * base data and the empire index, and Unpack reads them in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// An empire's answer to the current term of a contextual diplomatic exchange; the server fills in what it costs.
/// </summary>
public class OrderRespondToContextualDiplomaticExchange : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRespondToContextualDiplomaticExchange";

	public OrderRespondToContextualDiplomaticExchange(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderRespondToContextualDiplomaticExchange(GameEntityGUID gUID, StaticString currentTermName, StaticString choiceName, bool validate, string moodMessageOverride)
	{
		// The detailed constructor takes no empire index and sets it to -1.
		this.EmpireIndex = -1;
		this.GUID = gUID;
		this.CurrentTermName = currentTermName;
		this.ChoiceName = choiceName;
		this.Validate = validate;
		this.MoodMessageOverride = moodMessageOverride;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRespondToContextualDiplomaticExchange.AuthenticationPath;
		}
	}

	public GameEntityGUID GUID { get; set; }

	public StaticString CurrentTermName { get; set; }

	public StaticString ChoiceName { get; set; }

	public bool Validate { get; set; }

	public string MoodMessageOverride { get; set; }

	/// <summary>
	/// Neither Pack nor Unpack touches Costs, so its value stays on this instance only.
	/// </summary>
	public ResourceStock[] Costs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.GUID);
		// Null or empty names and a null mood message are written as empty strings, so all of them
		// come back empty after Unpack.
		writer.Write(StaticString.IsNullOrEmpty(this.CurrentTermName) ? string.Empty : this.CurrentTermName.ToString());
		writer.Write(StaticString.IsNullOrEmpty(this.ChoiceName) ? string.Empty : this.ChoiceName.ToString());
		writer.Write(this.Validate);
		writer.Write(this.MoodMessageOverride ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.GUID = reader.ReadUInt64();
		this.CurrentTermName = reader.ReadString();
		this.ChoiceName = reader.ReadString();
		this.Validate = reader.ReadBoolean();
		this.MoodMessageOverride = reader.ReadString();
	}
}
