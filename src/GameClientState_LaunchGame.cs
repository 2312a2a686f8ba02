/// <summary>
/// The client is launching the downloaded game.
/// </summary>
public class GameClientState_LaunchGame : GameClientState<GameClientState_LaunchGame>
{
	private Cyrotor.Coroutine coroutine;

	public GameClientState_LaunchGame(GameClient gameClient) : base(gameClient)
	{
	}

	// The hosting client makes the new game itself; there is nothing to download from its own server.
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		if (base.GameClient.Game == null && base.GameClient.Session.IsHosting)
		{
			this.coroutine = Cyrotor.Coroutine.StartCoroutine(GameLauncher.LaunchNewGame(base.GameClient.Session), new System.EventHandler<Cyrotor.CoroutineExceptionEventArgs>(this.Coroutine_Exception));
			return;
		}
		base.GameClient.PostStateChange(typeof(GameClientState_GameLaunched));
	}

	public override void Run()
	{
		base.Run();
		if (this.coroutine == null)
		{
			return;
		}
		this.coroutine.Run();
		if (this.coroutine != null && this.coroutine.IsFinished)
		{
			this.coroutine = null;
			base.GameClient.PostStateChange(typeof(GameClientState_GameLaunched));
		}
	}

	// A game that can't be made can't be played: the client stays here and says why.
	private void Coroutine_Exception(object sender, Cyrotor.CoroutineExceptionEventArgs e)
	{
		Game.LogError("The new game could not be launched.", new object[0]);
		Game.LogException(e.Exception);
		this.coroutine = null;
	}
}
