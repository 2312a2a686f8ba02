/*
 * Fleet event carrying the galaxy path the fleet started moving along.
 */
using Cyrotor.Unity.Game;

public class EventFleetMoveStarted : EventOnFleet
{
  public EventFleetMoveStarted(Empire empire, Fleet fleet, GalaxyPath path) : base(empire, fleet)
  {
    this.Path = path;
  }

  public GalaxyPath Path { get; private set; }
}
