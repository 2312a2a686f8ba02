/// <summary>
/// The client is connecting to the server.
/// </summary>
public class GameClientState_ConnectingToServer : GameClientState<GameClientState_ConnectingToServer>
{
	public GameClientState_ConnectingToServer(GameClient gameClient) : base(gameClient)
	{
	}
}
