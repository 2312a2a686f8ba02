/*
 * Holds only the index of the pirates' empire and its GameServer path, and overrides no packing,
 * so the base Pack and Unpack are all that run.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Eliminates the pirates' empire.
/// </summary>
public class OrderEliminatePirateEmpire : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderEliminatePirateEmpire";

	public OrderEliminatePirateEmpire(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderEliminatePirateEmpire.AuthenticationPath;
		}
	}
}
