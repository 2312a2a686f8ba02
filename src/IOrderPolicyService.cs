using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Says what to do with an order met in a given game state, along a chain of policies (orders
/// received, sent, going out or coming in). False when no policy applies.
/// </summary>
public interface IOrderPolicyService : IService
{
	bool TryResolveOrderPolicy(Cyrotor.Unity.Game.Orders.Order order, StaticString stateName, OrderPolicyChainType chainType, out OrderPolicy orderPolicy);
}
