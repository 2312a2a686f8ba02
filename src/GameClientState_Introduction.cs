/// <summary>
/// The game's introduction is playing.
/// </summary>
public class GameClientState_Introduction : GameClientState<GameClientState_Introduction>
{
	public GameClientState_Introduction(GameClient gameClient) : base(gameClient)
	{
	}
}
