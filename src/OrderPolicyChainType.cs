/// <summary>
/// Keys OrderPolicyService uses to store one policy per chain.
/// </summary>
public enum OrderPolicyChainType
{
	Order,
	Send,
	Outbound,
	Inbound
}
