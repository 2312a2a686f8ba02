/*
 * EventGameplayUnlocked subtype with no payload of its own.
 */
using Cyrotor.Unity.Game;

public class EventGameplayUnlockedMilitary : EventGameplayUnlocked
{
  public EventGameplayUnlockedMilitary(Empire empire) : base(empire) { }
}
