/*
 * Defines an order that holds only the index of the empire it was issued for and reports the
 * GameClient authentication path. It does not override Pack or Unpack, so it adds no fields to the
 * serialized form.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Refreshes which game nodes each empire sees.
/// </summary>
public class OrderRefreshGameNodesVisibility : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderRefreshGameNodesVisibility";

	public OrderRefreshGameNodesVisibility(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRefreshGameNodesVisibility.AuthenticationPath;
		}
	}
}
