/// <summary>
/// The side of the end-turn service the game drives: the last client state reached, and ending the
/// turn.
/// </summary>
public interface IEndTurnControl : IEndTurnService
{
	GameClientState LastGameClientState { get; }

	// False while a validator still holds the turn.
	bool EndTurn();
}
