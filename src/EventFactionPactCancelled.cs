/*
 * Tells an empire that a faction pact was cancelled, and which empire cancelled it.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFactionPactCancelled : EmpireEvent
{
  public EventFactionPactCancelled(Empire empire, Empire empireWhoCancelled) : base(empire, new object[0])
  {
    this.EmpireWhoCancelled = empireWhoCancelled;
  }

  public Empire EmpireWhoCancelled { get; private set; }
}
