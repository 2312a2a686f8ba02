/*
 * Abstract base for selling a tradable. It holds the currency, price, owner's price share and UID,
 * and packs them right after the base order fields. Subclasses call base.Pack and base.Unpack
 * first and then append their own fields, so these four always lead.
 */
using System.IO;
using Cyrotor;

public abstract class OrderSelloutTradable : Order
{
	[Order.Flow(Order.Control.SetByServer)]
	public float Price { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public float PriceShareForOwner { get; set; }

	[Order.Flow(Order.Control.Check)]
	public StaticString CurrencyName { get; private set; }

	[Order.Flow(Order.Control.SetByServer)]
	public ulong UID { get; set; }

	public OrderSelloutTradable(int empireIndex)
		: base(empireIndex)
	{
		// Currency defaults to empire money. Price, PriceShareForOwner and UID stay at zero until
		// assigned through their public setters, and are packed either way.
		CurrencyName = DepartmentOfTheTreasury.Resources.EmpireMoney;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(CurrencyName);
		writer.Write(Price);
		writer.Write(PriceShareForOwner);
		writer.Write(UID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		CurrencyName = reader.ReadString();
		Price = reader.ReadSingle();
		PriceShareForOwner = reader.ReadSingle();
		UID = reader.ReadUInt64();
	}
}
