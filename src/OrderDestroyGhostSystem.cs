using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys a ghost star system: a decolonization with no colony ship and no refund.
/// </summary>
public class OrderDestroyGhostSystem : OrderDecolonize
{
	public static new StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDestroyGhostSystem";

	public OrderDestroyGhostSystem()
	{
	}

	public OrderDestroyGhostSystem(int empireIndex, GameEntityGUID colonizeStarSystemGUID)
		: base(empireIndex, colonizeStarSystemGUID, false, false)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderDestroyGhostSystem.AuthenticationPath;
		}
	}
}
