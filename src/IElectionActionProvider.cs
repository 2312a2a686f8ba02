/// <summary>
/// Gives the action chosen for the current election.
/// </summary>
public interface IElectionActionProvider
{
	ElectionActionInfo ElectionActionInfo { get; }
}
