/*
 * Abstract empire event with no payload, passing only the empire to its base.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventGameplayUnlocked : EmpireEvent
{
  public EventGameplayUnlocked(Cyrotor.Unity.Game.Empire empire) : base(empire, new object[0])
  {
  }
}
