/// <summary>
/// Takes the result of an election and turns it into members.
/// </summary>
public interface IElectionResultInterpreter
{
	Senate.ElectionResultCode IsElectionResultValid(ElectionResult electionResult);

	void ParseElectionResult(ElectionResult electionResult, bool overwrite);
}
