/*
 * Carries the election action definition applied for an empire. The definition has a public
 * setter, so it can be replaced after construction.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventElectionActionApplied : EmpireEvent
{
  public EventElectionActionApplied(Cyrotor.Unity.Game.Empire empire, ElectionActionDefinition actionDefinition) : base(empire, new object[0])
  {
    this.ElectionActionDefinition = actionDefinition;
  }

  public ElectionActionDefinition ElectionActionDefinition { get; set; }
}
