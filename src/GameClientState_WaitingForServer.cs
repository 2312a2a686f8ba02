/// <summary>
/// First state of a client: nothing happens until the client connects.
/// </summary>
public class GameClientState_WaitingForServer : GameClientState<GameClientState_WaitingForServer>
{
	public GameClientState_WaitingForServer(GameClient gameClient) : base(gameClient)
	{
	}
}
