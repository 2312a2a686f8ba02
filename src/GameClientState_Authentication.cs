/// <summary>
/// The client is authenticating with the server.
/// </summary>
public class GameClientState_Authentication : GameClientState<GameClientState_Authentication>
{
	public GameClientState_Authentication(GameClient gameClient) : base(gameClient)
	{
	}
}
