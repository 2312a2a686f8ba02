/*
 * Base for planet destruction events that raise population events. Subclasses supply the
 * definitions.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

public abstract class EventOnPlanetDestruction : EventOnPlanet, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
    public abstract IEnumerable<PopulationEventDefinition> PopulationEventDefinitions { get; }

    /// <summary>
    /// The context uses the receiving empire in all three slots. The destroying fleet and the
    /// caller's source tag are kept as given.
    /// </summary>
    public EventOnPlanetDestruction(Empire empire, Fleet fleet, Planet planet, StaticString sourceType) : base(empire, planet)
    {
        this.Destroyer = fleet;
        this.SourceType = sourceType;
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
    }

    public Fleet Destroyer { get; private set; }
    public StaticString SourceType { get; private set; }
    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }
}
