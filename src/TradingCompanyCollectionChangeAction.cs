/// <summary>
/// Whether a trading company was added to or removed from a collection.
/// </summary>
public enum TradingCompanyCollectionChangeAction
{
	Add,
	Remove
}
