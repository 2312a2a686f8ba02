/// <summary>
/// Whether a ship design was added to or removed from the repository.
/// </summary>
public enum ShipDesignRepositoryChangeAction
{
	Add,
	Remove
}
