/*
 * Sets a marketplace tax rate for an empire and packs the index, the rate and a Cost value after
 * the base order fields.
 */
using System.IO;
using Cyrotor;

public class OrderSetMarketplaceTaxRate : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderSetMarketplaceTaxRate";

	[Order.Flow(Order.Control.Check)]
	public int EmpireIndex { get; protected set; }

	[Order.Flow(Order.Control.Check)]
	public float TaxRate { get; protected set; }

	/// <summary>
	/// Cost has a public setter and starts at 0. It is packed and unpacked even when never
	/// assigned, so the layout is always index, rate, cost.
	/// </summary>
	[Order.Flow(Order.Control.SetByServer)]
	public float Cost { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderSetMarketplaceTaxRate(int empireIndex, float taxRate)
	{
		EmpireIndex = empireIndex;
		TaxRate = taxRate;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndex);
		writer.Write(TaxRate);
		writer.Write(Cost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EmpireIndex = reader.ReadInt32();
		TaxRate = reader.ReadSingle();
		Cost = reader.ReadSingle();
	}
}
