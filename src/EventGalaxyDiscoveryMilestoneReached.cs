/*
 * Empire event for a galaxy discovery milestone, where Ratio identifies the milestone. Both hooks
 * it supplies depend on Ratio. The score reference name and the population event definition name
 * are format strings filled with it, so each milestone maps to its own score provider and
 * population definition.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventGalaxyDiscoveryMilestoneReached : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
  public EventGalaxyDiscoveryMilestoneReached(Empire empire, int ratio) : base(empire, new object[0])
  {
    this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
    this.Ratio = ratio;
  }

  public int Ratio { get; private set; }

  public StaticString ScoreProviderReferenceName
  {
    get
    {
      // A new StaticString is built from the shared format string on every read.
      return new StaticString(string.Format(ScoreProviderEvent.GalaxyDiscoveryMilestoneReached, this.Ratio));
    }
  }

  public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

  public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
  {
    get
    {
      IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
      PopulationEventDefinition eventDefinition = null;
      // For Ratio 25, the name looked up is PopulationPoliticalEventGalaxyDiscoveredAt25Percents.
      // A Ratio with no matching definition fails the assert.
      string eventName = string.Format(EventGalaxyDiscoveryMilestoneReached.ReadOnlyPopulationEventDefinitionName, this.Ratio);
      bool result = eventDatabase.TryGetValue(eventName, out eventDefinition);
      Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { eventName });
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

  private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventGalaxyDiscoveredAt{0}Percents";
}
