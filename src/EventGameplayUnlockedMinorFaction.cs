/*
 * EventGameplayUnlocked subtype adding no fields.
 */
using Cyrotor.Unity.Game;

public class EventGameplayUnlockedMinorFaction : EventGameplayUnlocked
{
  public EventGameplayUnlockedMinorFaction(Empire empire) : base(empire) { }
}
