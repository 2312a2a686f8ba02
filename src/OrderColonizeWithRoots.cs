using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Colonizes a planet through the roots of the empire; the preprocessor fixes the star system.
/// </summary>
public class OrderColonizeWithRoots : OrderColonize
{
	public static new StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderColonizeWithRoots";

	public OrderColonizeWithRoots()
	{
	}

	public OrderColonizeWithRoots(int empireIndex, GameEntityGUID planetGUID)
		: base(empireIndex, planetGUID, StarSystemState.Outpost, null)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderColonizeWithRoots.AuthenticationPath;
		}
	}
}
