/*
 * Sale order for one hero, which appends the hero's GUID after the shared sale fields.
 */
using System.IO;
using Cyrotor;

public class OrderSelloutTradableHero : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderSelloutTradableHero";

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID HeroGUID { get; private set; }

	public override StaticString Path => AuthenticationPath;

	public OrderSelloutTradableHero(int empireIndex, Hero hero)
		: base(empireIndex)
	{
		// Only the hero's GUID is kept, and hero must be non-null since its GUID is read here.
		HeroGUID = hero.GUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(HeroGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Read last, because Pack writes it after every field of OrderSelloutTradable.
		HeroGUID = reader.ReadUInt64();
	}
}
