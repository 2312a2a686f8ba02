/*
 * EventGameplayUnlocked subtype with no extra data.
 */
using Cyrotor.Unity.Game;

public class EventGameplayUnlockedDiplomacy : EventGameplayUnlocked
{
  public EventGameplayUnlockedDiplomacy(Empire empire) : base(empire) { }
}
