/*
 * EventGameplayUnlocked subtype adding nothing beyond the empire.
 */
using Cyrotor.Unity.Game;

public class EventGameplayUnlockedBuyout : EventGameplayUnlocked
{
  public EventGameplayUnlockedBuyout(Cyrotor.Unity.Game.Empire empire) : base(empire)
  {
  }
}
