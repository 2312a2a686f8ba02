/*
 * Asks for an opposite senator to be created for an empire. It carries the senator's GUID, which
 * starts as GameEntityGUID.Zero and is packed as one 8-byte value after the base fields.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCreateOppositeSenator : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderCreateOppositeSenator";

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.Share)]
	public GameEntityGUID SenatorGUID
	{
		get;
		set;
	}

	public OrderCreateOppositeSenator(int empireIndex)
		: base(empireIndex)
	{
		SenatorGUID = GameEntityGUID.Zero;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)SenatorGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		SenatorGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
