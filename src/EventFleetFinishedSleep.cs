/*
 * Reports that a fleet's sleep ended, with the SleepFleetAction interruption cause that ended it.
 */
using Cyrotor.Unity.Game;

public class EventFleetFinishedSleep : EventOnFleet
{
  public EventFleetFinishedSleep(Empire empire, Fleet fleet, SleepFleetAction.InterruptionCause interruptionCause) : base(empire, fleet)
  {
    this.InterruptionCause = interruptionCause;
  }

  public SleepFleetAction.InterruptionCause InterruptionCause { get; private set; }
}
