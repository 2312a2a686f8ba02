/// <summary>
/// The game-ending conditions were dealt with.
/// </summary>
public class GameClientState_DealtWithGameEndingConditions : GameClientState<GameClientState_DealtWithGameEndingConditions>
{
	public GameClientState_DealtWithGameEndingConditions(GameClient gameClient) : base(gameClient)
	{
	}
}
