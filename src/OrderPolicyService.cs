using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The order policies of the chains (orders received, sent, going out or coming in): a chain given a
/// policy applies it to every order met on it; on a chain with none, no policy resolves and the
/// order goes on as accepted.
/// </summary>
public class OrderPolicyService : IOrderPolicyService
{
	private readonly Dictionary<OrderPolicyChainType, OrderPolicy> policies = new Dictionary<OrderPolicyChainType, OrderPolicy>();

	public void SetOrderPolicy(OrderPolicyChainType chainType, OrderPolicy orderPolicy)
	{
		this.policies[chainType] = orderPolicy;
	}

	public bool TryResolveOrderPolicy(Cyrotor.Unity.Game.Orders.Order order, StaticString stateName, OrderPolicyChainType chainType, out OrderPolicy orderPolicy)
	{
		if (order != null && this.policies.TryGetValue(chainType, out orderPolicy))
		{
			return true;
		}
		orderPolicy = OrderPolicy.Unset;
		return false;
	}
}
