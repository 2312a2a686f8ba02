/// <summary>
/// Whether a trading company was added to or removed from a repository.
/// </summary>
public enum TradingCompanyRepositoryChangeAction
{
	Add,
	Remove
}
