/// <summary>
/// Marks a repository change as an addition or a removal.
/// </summary>
public enum EncounterRepositoryChangeAction
{
	Add,
	Remove
}
