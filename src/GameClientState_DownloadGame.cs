/// <summary>
/// The client is downloading the game from the server.
/// </summary>
public class GameClientState_DownloadGame : GameClientState<GameClientState_DownloadGame>
{
	public GameClientState_DownloadGame(GameClient gameClient) : base(gameClient)
	{
	}
}
