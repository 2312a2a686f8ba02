/*
 * Asks to switch the faction of the empire at the given index. The index is stored in this type's
 * own EmpireIndex property rather than passed to the base constructor. Pack writes the base order,
 * the index, then the faction name, and Unpack reads them in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderSwitchFaction : Cyrotor.Unity.Game.Orders.Order
{
	public OrderSwitchFaction(int empireIndex, StaticString factionName)
	{
		this.EmpireIndex = empireIndex;
		this.FactionName = factionName;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderSwitchFaction";

	public override StaticString Path
	{
		get
		{
			return OrderSwitchFaction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public int EmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public StaticString FactionName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.FactionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.FactionName = reader.ReadString();
	}
}
