/// <summary>
/// What came of an election action once the votes were counted.
/// </summary>
public class ElectionActionOutcome
{
	public enum OutcomeResult
	{
		None,
		Success,
		Failure
	}
}
