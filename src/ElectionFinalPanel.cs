/// <summary>
/// The last step of an election: it shows the senate the election gave.
/// </summary>
public class ElectionFinalPanel : ElectionPanel
{
	public ElectionResult SenateElectionResult
	{
		get
		{
			return (this.Arguments != null && this.Arguments.Length > 0) ? this.Arguments[0] as ElectionResult : null;
		}
	}
}
