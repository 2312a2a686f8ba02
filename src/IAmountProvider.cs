/// <summary>
/// Supplies an amount already formatted as display text.
/// </summary>
public interface IAmountProvider
{
	string FormattedAmount { get; }
}
