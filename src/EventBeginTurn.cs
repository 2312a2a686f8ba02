using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// A turn begins for the empire.
/// </summary>
public class EventBeginTurn : EmpireEvent
{
	public EventBeginTurn(Empire empire, int turn) : base(empire, turn)
	{
		this.Turn = turn;
	}

	public int Turn { get; private set; }
}
