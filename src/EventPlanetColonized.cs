/*
 * Event on a colonized planet that adds nothing beyond the base's empire, system and planet.
 */
using Cyrotor.Unity.Game;

public class EventPlanetColonized : EventOnColonizedPlanet
{
	public EventPlanetColonized(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet) : base(empire, colonizedStarSystem, colonizedPlanet)
	{
	}
}
