/*
 * Base for node events on a planet, placed on the planet's star system node.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnPlanet : EventOnGameNode, IEventOnPlanet
{
    public EventOnPlanet(Cyrotor.Unity.Game.Empire empire, Planet planet) :  base(empire, planet.StarSystemNode)
    {
        this.Planet = planet;
    }

    public Planet Planet { get; private set; }
}
