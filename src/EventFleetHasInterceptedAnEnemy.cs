/*
 * Fleet event for a guarding fleet that intercepted an enemy, built around the
 * GuardEmpireLocalAction involved. The fleets and the node are not stored here; they are read from
 * the action whenever they are accessed. The event feeds scoring under the
 * FleetHasInterceptedAnEnemy reference and population reactions through one definition found by a
 * fixed name.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventFleetHasInterceptedAnEnemy : EventOnFleet, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
  public EventFleetHasInterceptedAnEnemy(Empire empire, Fleet fleet, GuardEmpireLocalAction action) : base(empire, fleet)
  {
    this.Action = action;
    // The intercepting empire fills all three roles of the raising context.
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
  /// Replaces the base node with the action's node. The reported location therefore follows the
  /// action, and a null Action makes this property and Fleets throw.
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
      return ScoreProviderEvent.FleetHasInterceptedAnEnemy;
    }
  }

  public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

  public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
  {
    get
    {
      // As an iterator, this lookup runs only when the result is enumerated, and again on every
      // enumeration. Each enumeration yields one definition.
      IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
      PopulationEventDefinition eventDefinition = null;
      bool result = eventDatabase.TryGetValue(EventFleetHasInterceptedAnEnemy.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
      Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventFleetHasInterceptedAnEnemy.ReadOnlyPopulationEventDefinitionName });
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

  private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventFleetHasInterceptedAnEnemy";
}
