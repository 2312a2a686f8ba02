/*
 * Game-level event carrying the number of the turn that ends.
 */
using Cyrotor.Unity.Event;

public class EventEndTurn : GameEvent
{
  public EventEndTurn(int turn)
  {
    this.Turn = turn;
  }

  public int Turn { get; private set; }
}
