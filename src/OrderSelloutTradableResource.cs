/*
 * Sale order for a quantity of a named resource, which appends the quantity and then the name
 * after the shared sale fields.
 */
using System.IO;
using Cyrotor;

public class OrderSelloutTradableResource : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderSelloutTradableResource";

	[Order.Flow(Order.Control.Check)]
	public int Quantity { get; protected set; }

	[Order.Flow(Order.Control.Check)]
	public string ResourceName { get; private set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// Both values are stored as given; nothing here checks the quantity's sign or the resource
	/// name.
	/// </summary>
	public OrderSelloutTradableResource(int empireIndex, string resourceName, int quantity)
		: base(empireIndex)
	{
		ResourceName = resourceName;
		Quantity = quantity;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Quantity is written before ResourceName, and Unpack reads them in the same order.
		// Swapping them on one side alone would misread both.
		writer.Write(Quantity);
		writer.Write(ResourceName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		Quantity = reader.ReadInt32();
		ResourceName = reader.ReadString();
	}
}
