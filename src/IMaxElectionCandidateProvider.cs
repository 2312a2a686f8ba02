/// <summary>
/// Says how many candidates an election for it may have.
/// </summary>
public interface IMaxElectionCandidateProvider
{
	int MaxCandidates { get; }
}
