/*
 * Asks for a hacking beacon for an empire at a node position. The constructor sets only the empire
 * index and position. CreationTurn, ProcessingPowerAllocation and GUID keep their defaults until
 * they are set, and Pack and Unpack carry all five fields in the same order.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCreateHackingBeacon : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderCreateHackingBeacon";

	public override StaticString Path => OrderStartHackingProgram.AuthenticationPath;

	[Flow(Order.Control.ServerRead)]
	public int EmpireIndex
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public NodePosition Position
	{
		get;
		private set;
	}

	[Flow(Order.Control.Share)]
	public int CreationTurn
	{
		get;
		set;
	}

	[Flow(Order.Control.Share)]
	public float ProcessingPowerAllocation
	{
		get;
		set;
	}

	[Flow(Order.Control.Share)]
	public GameEntityGUID GUID
	{
		get;
		set;
	}

	public OrderCreateHackingBeacon(int empireIndex, NodePosition position)
	{
		EmpireIndex = empireIndex;
		Position = position;
	}

	/// <summary>
	/// The order is empire index, position, turn, the 4-byte float allocation, then the 8-byte
	/// GUID; Unpack reads them in the same sequence.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndex);
		NodePosition.Serialize(writer, Position);
		writer.Write(CreationTurn);
		writer.Write(ProcessingPowerAllocation);
		writer.Write((ulong)GUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EmpireIndex = reader.ReadInt32();
		Position = NodePosition.Deserialize(reader);
		CreationTurn = reader.ReadInt32();
		ProcessingPowerAllocation = reader.ReadSingle();
		GUID = (GameEntityGUID)reader.ReadUInt64();
	}

	/// <summary>
	/// Only the empire index and position appear; the turn, allocation and GUID are left out.
	/// </summary>
	public override string ToString()
	{
		return $"{base.ToString()}; empireIndex:{EmpireIndex}, position:{Position}";
	}
}
