/*
 * Game-level event with no payload.
 */
using Cyrotor.Unity.Event;

public class EventGameEnded : GameEvent
{
  public EventGameEnded()
  {
  }
}
