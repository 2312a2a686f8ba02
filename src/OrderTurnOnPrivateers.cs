/*
 * Names one fleet by a plain ulong rather than a GameEntityGUID, and serializes it as a single
 * 64-bit value after the base order data. The empire index goes to the base constructor.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTurnOnPrivateers : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderTurnOnPrivateers";

	public override StaticString Path
	{
		get
		{
			return OrderTurnOnPrivateers.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public ulong FleetGuid { get; private set; }

	public OrderTurnOnPrivateers(int empireIndex, ulong fleetGuid) : base(empireIndex)
	{
		this.FleetGuid = fleetGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.FleetGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGuid = reader.ReadUInt64();
	}
}
