/*
 * Base for star system events about a curiosity. The node comes from the curiosity, and the planet
 * and definition are captured when the event is created.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnCuriosity : EventOnStarSystemNode, IEventOnPlanet
{
    public EventOnCuriosity(Cyrotor.Unity.Game.Empire empire, Curiosity curiosity) : base(empire, curiosity.GetNode())
    {
        this.Curiosity = curiosity;
        // Null when the curiosity's controller is not a Planet, for example one on a non-planet
        // object.
        this.Planet = this.Curiosity.CuriosityController as Planet;
        this.CuriosityDefinition = curiosity.CuriosityDefinition;
    }

    /// <summary>
    /// Variant that also records an instigating empire.
    /// </summary>
    public EventOnCuriosity(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, Curiosity curiosity) : base(empire, instigator, curiosity.GetNode())
    {
        this.Curiosity = curiosity;
        this.Planet = this.Curiosity.CuriosityController as Planet;
        this.CuriosityDefinition = curiosity.CuriosityDefinition;
    }

    public Curiosity Curiosity { get; private set; }
    public Planet Planet { get; private set; }
    public CuriosityDefinition CuriosityDefinition { get; private set; }
}
