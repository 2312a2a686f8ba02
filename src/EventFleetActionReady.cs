/*
 * Fleet event naming, by static name, the fleet action that has become ready.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventFleetActionReady : EventOnFleet
{
  public EventFleetActionReady(Empire empire, Fleet fleet, StaticString actionName) : base(empire, fleet)
  {
    this.ActionName = actionName;
  }

  public StaticString ActionName { get; private set; }
}
