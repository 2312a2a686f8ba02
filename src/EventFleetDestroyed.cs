/*
 * Fleet event that also acts as a score provider under the fixed reference name "FleetDestroyed".
 * Its explicit IScoreProviderEvent members forward to the base Empire and Instigator, so scoring
 * sees the same empires as any other consumer.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventFleetDestroyed : EventOnFleet, IScoreProviderEvent
{
  public EventFleetDestroyed(Empire empire, Fleet fleet) : base(empire, fleet)
  {
  }

  public StaticString ScoreProviderReferenceName
  {
    get
    {
      return "FleetDestroyed";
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
}
