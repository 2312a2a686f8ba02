/*
 * Carries the GUID of a curiosity to remove and the empire index given to the constructor. Pack
 * writes the index, then the GUID as 8 bytes, after the base data, and Unpack reads them back in
 * that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes a curiosity from the galaxy.
/// </summary>
public class OrderRemoveCuriosity : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRemoveCuriosity";

	public OrderRemoveCuriosity(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRemoveCuriosity.AuthenticationPath;
		}
	}

	public GameEntityGUID CuriosityGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.CuriosityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.CuriosityGUID = reader.ReadUInt64();
	}
}
