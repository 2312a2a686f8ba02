/// <summary>
/// The client is connected to the server.
/// </summary>
public class GameClientState_ConnectedToServer : GameClientState<GameClientState_ConnectedToServer>
{
	public GameClientState_ConnectedToServer(GameClient gameClient) : base(gameClient)
	{
	}
}
