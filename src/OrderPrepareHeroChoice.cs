/*
 * Carries two indices, the gauge and the card in its choice, packed after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Tells which hero card of an unlock gauge's choice the player has picked before recruiting.
/// </summary>
public class OrderPrepareHeroChoice : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderPrepareHeroChoice";

	public OrderPrepareHeroChoice()
	{
	}

	/// <summary>
	/// Neither index is checked here, and any int is stored and sent.
	/// </summary>
	public OrderPrepareHeroChoice(int empireIndex, int gaugeIndex, int cardIndex)
		: base(empireIndex)
	{
		this.GaugeIndex = gaugeIndex;
		this.CardIndex = cardIndex;
	}

	public override StaticString Path
	{
		get
		{
			return OrderPrepareHeroChoice.AuthenticationPath;
		}
	}

	public int GaugeIndex { get; set; }

	public int CardIndex { get; set; }

	/// <summary>
	/// Writes 8 bytes, the gauge index then the card index, which Unpack reads in this order.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GaugeIndex);
		writer.Write(this.CardIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GaugeIndex = reader.ReadInt32();
		this.CardIndex = reader.ReadInt32();
	}
}
