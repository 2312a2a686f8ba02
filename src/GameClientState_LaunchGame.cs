/// <summary>
/// The client is launching the downloaded game.
/// </summary>
public class GameClientState_LaunchGame : GameClientState<GameClientState_LaunchGame>
{
	public GameClientState_LaunchGame(GameClient gameClient) : base(gameClient)
	{
	}
}
