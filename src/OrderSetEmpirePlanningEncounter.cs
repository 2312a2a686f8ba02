/*
 * Ties an empire index to a node GUID for a planning encounter and packs both after the base order
 * fields. The empire index is a property of this order and is not passed to the base constructor.
 */
using System.IO;
using Cyrotor;

public class OrderSetEmpirePlanningEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderSetEmpirePlanningEncounter";

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID NodeGUID { get; private set; }

	[Order.Flow(Order.Control.Check)]
	public int EmpireIndex { get; private set; }

	public override StaticString Path => AuthenticationPath;

	public OrderSetEmpirePlanningEncounter(GameEntityGUID nodeGUID, int empireIndex)
	{
		NodeGUID = nodeGUID;
		EmpireIndex = empireIndex;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(NodeGUID);
		writer.Write(EmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The node GUID comes first, then the Int32 index, matching Pack.
		NodeGUID = reader.ReadUInt64();
		EmpireIndex = reader.ReadInt32();
	}
}
