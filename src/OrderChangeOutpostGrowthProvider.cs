/*
 * Links an outpost to a colony for one empire by their GUIDs, each written as a 64-bit value after
 * the base order data, outpost first. Unpack reads them in the same order, so swapping either side
 * would exchange the two roles.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Makes a colony the growth provider of an outpost.
/// </summary>
public class OrderChangeOutpostGrowthProvider : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderChangeOutpostGrowthProvider";

	/// <summary>
	/// Used before Unpack; both GUIDs stay at their defaults until they are read.
	/// </summary>
	public OrderChangeOutpostGrowthProvider()
	{
	}

	public OrderChangeOutpostGrowthProvider(int empireIndex, GameEntityGUID outpostGUID, GameEntityGUID colonyGUID)
		: base(empireIndex)
	{
		this.OutpostGUID = outpostGUID;
		this.ColonyGUID = colonyGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeOutpostGrowthProvider.AuthenticationPath;
		}
	}

	public GameEntityGUID OutpostGUID { get; set; }

	public GameEntityGUID ColonyGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.OutpostGUID);
		writer.Write((ulong)this.ColonyGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.OutpostGUID = reader.ReadUInt64();
		this.ColonyGUID = reader.ReadUInt64();
	}
}
