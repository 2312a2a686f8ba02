/// <summary>
/// The game is launched and the client is ready to play.
/// </summary>
public class GameClientState_GameLaunchedAndReady : GameClientState<GameClientState_GameLaunchedAndReady>
{
	public GameClientState_GameLaunchedAndReady(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Gui.GuiService.HideWindow<LoadingWindow>(false);
	}
}
