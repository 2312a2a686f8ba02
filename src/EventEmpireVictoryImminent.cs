/*
 * Warns that an empire is near a victory condition. The base event receives the condition's
 * definition, so a null condition throws during construction. Empire stays publicly settable.
 */
using Cyrotor.Unity.Game;

public class EventEmpireVictoryImminent : EventOnVictoryCondition
{
  public EventEmpireVictoryImminent(Empire empire, VictoryCondition victoryCondition) : base(victoryCondition.Definition)
  {
    this.Empire = empire;
    this.VictoryCondition = victoryCondition;
  }

  public Empire Empire { get; set; }

  public VictoryCondition VictoryCondition { get; private set; }
}
