/// <summary>
/// Values stored per chain by OrderPolicyService; Unset means none resolved.
/// </summary>
public enum OrderPolicy
{
	Unset,
	Accept,
	Continue,
	Reject,
	Drop,
	Queue,
	Log,
	Ignore
}
