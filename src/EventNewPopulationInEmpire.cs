/*
 * Empire event raised when a population of a new affinity joins an empire. It serves as a score
 * provider and as a population event source. Both context slots and both score members use the
 * same empire. Its population definition is resolved by a fixed name from the database.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventNewPopulationInEmpire : EmpireEvent, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
    private static readonly StaticString ReadOnlyPopulationPoliticalEventDefinitionName = "PopulationPoliticalEventNewPopulationInEmpire";

    /// <summary>
    /// The context uses this empire as the source, the instigator and the target alike.
    /// </summary>
    public EventNewPopulationInEmpire(Empire empire, StaticString affinity) : base(empire)
    {
        this.Affinity = affinity;
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
    }

    public StaticString Affinity { get; private set; }

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            return ScoreProviderEvent.NewPopulationInEmpire;
        }
    }

    /// <summary>
    /// Explicit interface members forward the base Empire and Instigator unchanged.
    /// </summary>
    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
    {
        get
        {
            return base.Empire;
        }
    }

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
    {
        get
        {
            return base.Instigator;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

    /// <summary>
    /// Lazy iterator that runs the lookup on each enumeration and yields one definition. A failed
    /// lookup is reported through the assert, and whatever TryGetValue produced is still yielded.
    /// </summary>
    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
            PopulationEventDefinition eventDefinition = null;
            bool result = eventDatabase.TryGetValue(EventNewPopulationInEmpire.ReadOnlyPopulationPoliticalEventDefinitionName, out eventDefinition);
            Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventNewPopulationInEmpire.ReadOnlyPopulationPoliticalEventDefinitionName });
            yield return eventDefinition;
        }
    }
}
