/*
 * Fleet event for a fleet that was attacked. It feeds scoring and population reactions. Scoring
 * uses a fixed reference name. Population reactions use a single definition, fetched by a fixed
 * name from the PopulationEventDefinition database and raised in a context where the event's
 * empire fills all three roles.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventFleetGotAttackedByAnEnemy : EventOnFleet, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
  public EventFleetGotAttackedByAnEnemy(Empire empire, Fleet fleet) : base(empire, fleet)
  {
    this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
  }

  public StaticString ScoreProviderReferenceName
  {
    get
    {
      return ScoreProviderEvent.FleetGotAttackedByAnEnemy;
    }
  }

  public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

  public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
  {
    get
    {
      // The getter is an iterator, so the database lookup and the assert run only when the
      // sequence is enumerated, not when the property is read. They run again on each enumeration,
      // and each enumeration yields exactly one item.
      IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
      PopulationEventDefinition eventDefinition = null;
      bool result = eventDatabase.TryGetValue(EventFleetGotAttackedByAnEnemy.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
      Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventFleetGotAttackedByAnEnemy.ReadOnlyPopulationEventDefinitionName });
      yield return eventDefinition;
      yield break;
    }
  }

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

  private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventFleetGotAttackedByAnEnemy";
}
