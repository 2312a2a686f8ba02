using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The forecast of the next election.
/// </summary>
public class EventElectionSurvey : EmpireEvent
{
	public EventElectionSurvey(Empire empire, ElectionResult electionResult) : base(empire, electionResult)
	{
		this.ElectionResult = electionResult;
	}

	public ElectionResult ElectionResult { get; private set; }
}
