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
		// The game is made and its windows are loaded (the frame after its creation): its load has ended.
		Cyrotor.Unity.Game.GameService gameService = Services.GetService<IGameService>() as Cyrotor.Unity.Game.GameService;
		if (gameService != null && base.GameClient.Game != null)
		{
			gameService.EndLoad(base.GameClient.Game);
		}
		// The nodes of a loaded game go to the systems that influence them, as at each visibility update.
		IInfluenceService influenceService = Services.GetService<IInfluenceService>();
		if (influenceService != null)
		{
			influenceService.UpdateInfluence();
		}
		base.GameClient.PostStateChange(typeof(GameClientState_GameLaunchedAndReady));
	}
}
