using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// An empire leaves its alliance for good: the alliance is destroyed if it empties, relations fall
/// back to the given state and the alliance's wars are left.
/// </summary>
public class OrderRenounceAlliance : OrderLeaveAlliance
{
	public static new StaticString AuthenticationPath = "GameServer/OrderRenounceAlliance";

	public OrderRenounceAlliance(StaticString newRelationStateName, int empireIndex) : base(true, true, newRelationStateName, true, empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRenounceAlliance.AuthenticationPath;
		}
	}
}
