/*
 * Star system event narrowed to one colonized planet.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnColonizedPlanet : EventOnColonizedStarSystem, IEventOnPlanet
{
    public EventOnColonizedPlanet(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet) : base(empire, colonizedStarSystem)
    {
        this.ColonizedPlanet = colonizedPlanet;
    }

    public ColonizedPlanet ColonizedPlanet { get; private set; }

    /// <summary>
    /// Unlike the stored planet, this returns null when no colonized planet was given, rather than
    /// throwing.
    /// </summary>
    public Planet Planet
    {
        get
        {
            if (this.ColonizedPlanet != null)
            {
                return this.ColonizedPlanet.Planet;
            }
            return null;
        }
    }
}
