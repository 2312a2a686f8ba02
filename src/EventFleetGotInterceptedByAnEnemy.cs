/*
 * Fleet event for a fleet intercepted by a guarding enemy, built around the GuardEmpireLocalAction
 * involved. Fleets and GameNode read through that action each time they are accessed, so they
 * follow its current state rather than a snapshot. The event also supplies a score reference name
 * and one population event definition looked up by a fixed name.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventFleetGotInterceptedByAnEnemy : EventOnFleet, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
  public EventFleetGotInterceptedByAnEnemy(Empire empire, Fleet fleet, GuardEmpireLocalAction action) : base(empire, fleet)
  {
    this.Action = action;
    // The receiving empire fills every role of the raising context.
    this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
  }

  public GuardEmpireLocalAction Action { get; private set; }

  public IEnumerable<Fleet> Fleets
  {
    get
    {
      return this.Action.Fleets;
    }
  }

  /// <summary>
  /// Overrides the base node so the event is located where the guard action is, not at the value
  /// the base was built with. If Action is null, reading this property or Fleets throws.
  /// </summary>
  public override GameNode GameNode
  {
    get
    {
      return this.Action.GameNode;
    }
  }

  public StaticString ScoreProviderReferenceName
  {
    get
    {
      return ScoreProviderEvent.FleetGotInterceptedByAnEnemy;
    }
  }

  public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

  public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
  {
    get
    {
      // Iterator body: nothing here runs until enumeration, and each enumeration repeats the
      // database lookup and yields one definition.
      IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
      PopulationEventDefinition eventDefinition = null;
      bool result = eventDatabase.TryGetValue(EventFleetGotInterceptedByAnEnemy.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
      Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventFleetGotInterceptedByAnEnemy.ReadOnlyPopulationEventDefinitionName });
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

  private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventFleetGotInterceptedByAnEnemy";
}
