/// <summary>
/// The server refused the client's authentication.
/// </summary>
public class GameClientState_AuthenticationFailed : GameClientState<GameClientState_AuthenticationFailed>
{
	public GameClientState_AuthenticationFailed(GameClient gameClient) : base(gameClient)
	{
	}
}
