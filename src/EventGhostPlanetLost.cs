/*
 * Planet event with no payload beyond the empire and the planet.
 */
using Cyrotor.Unity.Game;

public class EventGhostPlanetLost : EventOnPlanet
{
  public EventGhostPlanetLost(Empire empire, Planet planet) : base(empire, planet) { }
}
