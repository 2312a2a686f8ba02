using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Eliminates the pirates' empire.
/// </summary>
public class OrderEliminatePirateEmpire : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderEliminatePirateEmpire";

	public OrderEliminatePirateEmpire(int empireIndex) : base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderEliminatePirateEmpire.AuthenticationPath;
		}
	}
}
