/*
 * Base for events on a colonized star system. It records the system and snapshots the type names
 * of its colonized planets at construction.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;

public abstract class EventOnColonizedStarSystem : EventOnStarSystemNode
{
    public EventOnColonizedStarSystem(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, ColonizedStarSystem colonizedStarSystem) : base(empire, instigator, colonizedStarSystem.Node)
    {
        // Strips every occurrence of PlanetType from each type name, so a type named PlanetTypeX
        // is stored as X. Planets colonized later are not added.
        for (int index = 0; index < colonizedStarSystem.PlanetsColonized.Count; ++index)
            this.planetTypes.Add(colonizedStarSystem.PlanetsColonized[index].Planet.Type.ToString().Replace("PlanetType", string.Empty));
        this.ColonizedStarSystem = colonizedStarSystem;
    }

    /// <summary>
    /// Same snapshot without an instigator. Field initializers run before either constructor body,
    /// so planetTypes is never null here.
    /// </summary>
    public EventOnColonizedStarSystem(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem.Node)
    {
        for (int index = 0; index < colonizedStarSystem.PlanetsColonized.Count; ++index)
            this.planetTypes.Add(colonizedStarSystem.PlanetsColonized[index].Planet.Type.ToString().Replace("PlanetType", string.Empty));
        this.ColonizedStarSystem = colonizedStarSystem;
    }

    public ColonizedStarSystem ColonizedStarSystem { get; private set; }
    protected List<Cyrotor.StaticString> planetTypes = new List<Cyrotor.StaticString>();
}
