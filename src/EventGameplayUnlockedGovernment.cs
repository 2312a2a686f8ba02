/*
 * EventGameplayUnlocked subtype that only forwards the empire.
 */
using Cyrotor.Unity.Game;

public class EventGameplayUnlockedGovernment : EventGameplayUnlocked
{
  public EventGameplayUnlockedGovernment(Cyrotor.Unity.Game.Empire empire) : base(empire)
  {
  }
}
