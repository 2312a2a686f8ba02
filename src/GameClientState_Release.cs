/// <summary>
/// The client is releasing its game.
/// </summary>
public class GameClientState_Release : GameClientState<GameClientState_Release>
{
	public GameClientState_Release(GameClient gameClient) : base(gameClient)
	{
	}
}
