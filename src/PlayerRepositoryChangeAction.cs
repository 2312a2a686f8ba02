/// <summary>
/// Kinds of player repository change that PlayerRepositoryChangeEventArgs carries; Change is the
/// only one.
/// </summary>
public enum PlayerRepositoryChangeAction
{
	Change
}
