/*
 * Colonized planet event raised when an outpost action starts on a planet. It carries the action's
 * definition.
 */
using Cyrotor.Unity.Game;

public class EventOutpostActionStarted : EventOnColonizedPlanet
{
    public EventOutpostActionStarted(Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet, OutpostActionDefinition outpostActionDefinition) : base(empire, colonizedStarSystem, colonizedPlanet)
    {
        this.OutpostActionDefinition = outpostActionDefinition;
    }

    public OutpostActionDefinition OutpostActionDefinition { get; private set; }
}
