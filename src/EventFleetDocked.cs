/*
 * Marks a fleet docking at a node, and feeds scoring under the OwnedFleetDockedToNode reference.
 * The base event holds the node and the fleet is kept separately. The explicit score-provider
 * members forward to the base Empire and Instigator.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventFleetDocked : EventOnGameNode, IScoreProviderEvent
{
  public EventFleetDocked(Empire empire, GameNode node, Fleet fleet) : base(empire, node)
  {
    this.Fleet = fleet;
  }

  public Fleet Fleet { get; private set; }

  public StaticString ScoreProviderReferenceName
  {
    get
    {
      return ScoreProviderEvent.OwnedFleetDockedToNode;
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
