using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Eliminates an empire from the game.
/// </summary>
public class OrderEliminateEmpire : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderEliminateEmpire";

	public OrderEliminateEmpire(int empireIndex) : base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderEliminateEmpire.AuthenticationPath;
		}
	}
}
