using System;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Writes an order as its type name followed by its own fields, and reads it back.
/// </summary>
public static class GameOrderPacking
{
	public static void Pack(System.IO.BinaryWriter writer, Cyrotor.Unity.Game.Orders.Order order)
	{
		writer.Write(order != null);
		if (order == null)
		{
			return;
		}
		writer.Write(order.GetType().AssemblyQualifiedName);
		order.Pack(writer);
	}

	public static Cyrotor.Unity.Game.Orders.Order Unpack(System.IO.BinaryReader reader)
	{
		if (!reader.ReadBoolean())
		{
			return null;
		}
		Type orderType = Type.GetType(reader.ReadString(), true);
		Cyrotor.Unity.Game.Orders.Order order = (Cyrotor.Unity.Game.Orders.Order)Activator.CreateInstance(orderType, true);
		order.Unpack(reader);
		return order;
	}
}
