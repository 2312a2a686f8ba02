/*
 * Star system event raised when an outpost is abandoned. It raises one population event looked up
 * by fixed name. Unlike most siblings, the base receives no instigator, while the population
 * context gets the instigator and the star system itself as its third slot.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventOutpostAbandonned : EventOnStarSystemNode, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
    private static readonly StaticString ReadOnlyPopulationEventDefinitionOutpostAbandonned = "PopulationPoliticalEventOutpostAbandonned";

    private readonly PopulationEventRaisingContext raisingContext;

    public EventOutpostAbandonned(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem.Node)
    {
        // Built once and stored read-only, so the property returns the same context every time.
        this.raisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem); 
    }

    /// <summary>
    /// Deferred: the lookup runs on each enumeration and yields one definition. A missing entry is
    /// flagged by the assert but still yielded.
    /// </summary>
    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
            PopulationEventDefinition eventDefinition = null;
            bool result = eventDatabase.TryGetValue(EventOutpostAbandonned.ReadOnlyPopulationEventDefinitionOutpostAbandonned, out eventDefinition);
            Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventOutpostAbandonned.ReadOnlyPopulationEventDefinitionOutpostAbandonned });
            yield return eventDefinition;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext
    {
        get
        {
            return this.raisingContext;
        }
    }
}
