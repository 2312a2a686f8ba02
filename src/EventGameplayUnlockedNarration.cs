/*
 * EventGameplayUnlocked subtype that forwards only the empire.
 */
using Cyrotor.Unity.Game;

public class EventGameplayUnlockedNarration : EventGameplayUnlocked
{
  public EventGameplayUnlockedNarration(Cyrotor.Unity.Game.Empire empire) : base(empire)
  {
  }
}
