/// <summary>
/// A client state whose agencies that are IGameStateUpdatable of it are updated every frame.
/// </summary>
public abstract class GameClientState<T> : GameClientState where T : GameClientState<T>
{
	protected GameClientState(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Run()
	{
		base.Run();
		GameStateUpdater.UpdateAgencies<T>(base.GameClient);
	}
}
