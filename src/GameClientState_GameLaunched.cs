/// <summary>
/// The game is launched on the client.
/// </summary>
public class GameClientState_GameLaunched : GameClientState<GameClientState_GameLaunched>
{
	public GameClientState_GameLaunched(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		base.GameClient.PostStateChange(typeof(GameClientState_GameLaunchedAndReady));
	}
}
