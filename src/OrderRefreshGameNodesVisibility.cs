using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Refreshes which game nodes each empire sees.
/// </summary>
public class OrderRefreshGameNodesVisibility : Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderRefreshGameNodesVisibility";

	public OrderRefreshGameNodesVisibility(int empireIndex) : base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderRefreshGameNodesVisibility.AuthenticationPath;
		}
	}
}
