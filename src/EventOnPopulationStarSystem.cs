/*
 * Colonized system event about one population within that system.
 */
using Cyrotor.Unity.Game;

public class EventOnPopulationStarSystem : EventOnColonizedStarSystem
{
    public EventOnPopulationStarSystem(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, PopulationStarSystem population) : base(empire, colonizedStarSystem)
    {
        this.PopulationStarSystem = population;
    }

    public PopulationStarSystem PopulationStarSystem { get; private set; }
}
