/*
 * Order naming an empire to mark for elimination. The empire index is kept in its own property
 * rather than passed to the base constructor.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderMarkEmpireForElimination : Cyrotor.Unity.Game.Orders.Order
{
	public OrderMarkEmpireForElimination(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderMarkEmpireForElimination.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public int EmpireIndex { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The index is converted to network byte order before writing and back after reading in
		// Unpack, so both sides must apply the conversion; on a little-endian host, index 1 goes
		// out as bytes 00 00 00 01.
		writer.Write(System.Net.IPAddress.HostToNetworkOrder(this.EmpireIndex));
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = System.Net.IPAddress.NetworkToHostOrder(reader.ReadInt32());
	}

	public static Cyrotor.StaticString AuthenticationPath = "GameServer/OrderMarkEmpireForElimination";
}
