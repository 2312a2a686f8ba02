/*
 * Carries an empire's election result. ElectionResult keeps a public setter, so a handler can
 * replace it.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventElectionFinished : EmpireEvent
{
  public EventElectionFinished(Cyrotor.Unity.Game.Empire empire, ElectionResult electionResult) : base(empire, new object[0])
  {
    this.ElectionResult = electionResult;
  }

  public ElectionResult ElectionResult { get; set; }
}
