/// <summary>
/// The client lost its server.
/// </summary>
public class GameClientState_DisconnectedFromServer : GameClientState<GameClientState_DisconnectedFromServer>
{
	public GameClientState_DisconnectedFromServer(GameClient gameClient) : base(gameClient)
	{
	}
}
