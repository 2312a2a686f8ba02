/*
 * Game event that records a turn number, set once at construction.
 */
using Cyrotor.Unity.Event;

public class EventPostEndTurn : GameEvent
{
	public EventPostEndTurn(int turn)
	{
		this.Turn = turn;
	}

	public int Turn { get; private set; }
}
