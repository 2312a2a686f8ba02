using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Moves on the empire's idle fleets that still have somewhere to go.
/// </summary>
public class OrderMoveIdleFleets : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderMoveIdleFleets";

	public OrderMoveIdleFleets()
	{
	}

	public OrderMoveIdleFleets(int empireIndex)
		: base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderMoveIdleFleets.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
	}
}
