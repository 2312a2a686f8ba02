/// <summary>
/// A server state whose agencies that are IGameStateUpdatable of it are updated every frame.
/// </summary>
public abstract class GameServerState<T> : GameServerState where T : GameServerState<T>
{
	protected GameServerState(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Run()
	{
		base.Run();
		GameStateUpdater.UpdateAgencies<T>(base.GameServer);
	}
}
