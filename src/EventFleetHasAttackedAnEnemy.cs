/*
 * Fleet event for a fleet that attacked another empire. It records the attacked empire and whether
 * privateers were involved. It feeds scoring under the FleetHasAttackedAnEnemy reference. It feeds
 * population reactions through one definition fetched by a fixed name, with the attacking empire
 * placed in every role of the raising context.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventFleetHasAttackedAnEnemy : EventOnFleet, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
  public EventFleetHasAttackedAnEnemy(Empire empire, Fleet fleet, Empire attackedEmpire, bool involvesPrivateers) : base(empire, fleet)
  {
    this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
    this.AttackedEmpire = attackedEmpire;
    this.InvolvesPrivateers = involvesPrivateers;
  }

  public Empire AttackedEmpire { get; private set; }

  public bool InvolvesPrivateers { get; private set; }

  public StaticString ScoreProviderReferenceName
  {
    get
    {
      return ScoreProviderEvent.FleetHasAttackedAnEnemy;
    }
  }

  public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

  public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
  {
    get
    {
      // Lazy iterator: the database is queried and the assert is checked only when the sequence is
      // enumerated. This happens once per enumeration, and each enumeration yields a single
      // definition.
      IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
      PopulationEventDefinition eventDefinition = null;
      bool result = eventDatabase.TryGetValue(EventFleetHasAttackedAnEnemy.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
      Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventFleetHasAttackedAnEnemy.ReadOnlyPopulationEventDefinitionName });
      yield return eventDefinition;
      yield break;
    }
  }

  /// <summary>
  /// The explicit score-provider members forward to the base event, so scoring reads the same
  /// empire and instigator as any other consumer.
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

  private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventFleetHasAttackedAnEnemy";
}
