/*
 * Colonized-planet event built from a star system and a planet, with no extra data.
 */
using Cyrotor.Unity.Game;

public class EventGhostSystemCreated : EventOnColonizedPlanet
{
  public EventGhostSystemCreated(Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet) : base(empire, colonizedStarSystem, colonizedPlanet) { }
}
