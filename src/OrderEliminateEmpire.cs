/*
 * Holds only the index of the empire to eliminate and its GameServer path, and overrides no
 * packing, so the base Pack and Unpack are all that run.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Eliminates an empire from the game.
/// </summary>
public class OrderEliminateEmpire : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderEliminateEmpire";

	public OrderEliminateEmpire(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderEliminateEmpire.AuthenticationPath;
		}
	}
}
