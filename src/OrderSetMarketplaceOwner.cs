/*
 * Names the empire that owns the marketplace and packs its index as one Int32 after the base order
 * fields.
 */
using System.IO;
using Cyrotor;

public class OrderSetMarketplaceOwner : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderSetMarketplaceOwner";

	[Order.Flow(Order.Control.Check)]
	public int EmpireIndex { get; protected set; }

	public override StaticString Path => AuthenticationPath;

	public OrderSetMarketplaceOwner(int empireIndex)
	{
		// The index is a property of this order; the base constructor receives none.
		EmpireIndex = empireIndex;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EmpireIndex = reader.ReadInt32();
	}
}
