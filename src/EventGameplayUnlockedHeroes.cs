/*
 * EventGameplayUnlocked subtype carrying just the empire.
 */
using Cyrotor.Unity.Game;

public class EventGameplayUnlockedHeroes : EventGameplayUnlocked
{
  public EventGameplayUnlockedHeroes(Empire empire) : base(empire) { }
}
