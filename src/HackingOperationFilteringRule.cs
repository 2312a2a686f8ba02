/// <summary>
/// Three filter values, numbered 0, 1 and 2 in declaration order.
/// </summary>
public enum HackingOperationFilteringRule
{
	None,
	OnlyRegular,
	OnlyTrace
}
