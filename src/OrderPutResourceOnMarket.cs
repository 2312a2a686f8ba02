/*
 * Carries a resource by name, a quantity and a UID for an empire's market sale.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Puts a resource for sale on the market.
/// </summary>
public class OrderPutResourceOnMarket : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderPutResourceOnMarket";

	public OrderPutResourceOnMarket(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderPutResourceOnMarket.AuthenticationPath;
		}
	}

	public StaticString ResourceName { get; set; }

	public int Quantity { get; set; }

	public ulong UID { get; set; }

	/// <summary>
	/// Writes the index, the name, the 4-byte quantity and the 8-byte UID in the order Unpack reads
	/// them.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// A null or empty name is written as an empty string, so the reader always finds a string
		// before the quantity.
		writer.Write(StaticString.IsNullOrEmpty(this.ResourceName) ? string.Empty : this.ResourceName.ToString());
		writer.Write(this.Quantity);
		writer.Write(this.UID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ResourceName = reader.ReadString();
		this.Quantity = reader.ReadInt32();
		this.UID = reader.ReadUInt64();
	}
}
