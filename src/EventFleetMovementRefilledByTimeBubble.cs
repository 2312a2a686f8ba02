/*
 * Fleet event carrying the link whose time bubble refilled the fleet's movement.
 */
using Cyrotor.Unity.Game;

public class EventFleetMovementRefilledByTimeBubble : EventOnFleet
{
  public EventFleetMovementRefilledByTimeBubble(Empire empire, Fleet fleet, Link link) : base(empire, fleet)
  {
    this.Link = link;
  }

  public Link Link { get; private set; }
}
