/*
 * Carries an empire's marketplace advertisement: the item by name, how many turns it runs, its
 * price, and whether it is anonymous and sends a notification.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Posts an advertisement for an item on the marketplace for some turns, for a price.
/// </summary>
public class OrderPostMarketplaceAdvertisement : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderPostMarketplaceAdvertisement";

	public OrderPostMarketplaceAdvertisement()
	{
	}

	public OrderPostMarketplaceAdvertisement(int empireIndex, StaticString itemName, int turns, bool anonymous, bool withNotification, float price)
		: base(empireIndex)
	{
		this.ItemName = itemName;
		this.Turns = turns;
		this.Anonymous = anonymous;
		this.WithNotification = withNotification;
		this.Price = price;
	}

	public override StaticString Path
	{
		get
		{
			return OrderPostMarketplaceAdvertisement.AuthenticationPath;
		}
	}

	public StaticString ItemName { get; set; }

	public int Turns { get; set; }

	public bool Anonymous { get; set; }

	public bool WithNotification { get; set; }

	public float Price { get; set; }

	/// <summary>
	/// The field order here is item name, turns, anonymous, notification, then price, and Unpack
	/// reads the same order. Swapping the two bools would go unnoticed, since each is one byte.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null name is written as an empty string so the reader always finds a string.
		writer.Write((string)this.ItemName ?? string.Empty);
		writer.Write(this.Turns);
		writer.Write(this.Anonymous);
		writer.Write(this.WithNotification);
		writer.Write(this.Price);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ItemName = reader.ReadString();
		this.Turns = reader.ReadInt32();
		this.Anonymous = reader.ReadBoolean();
		this.WithNotification = reader.ReadBoolean();
		this.Price = reader.ReadSingle();
	}
}
