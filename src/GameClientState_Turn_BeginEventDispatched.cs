/// <summary>
/// The turn-begin events were dispatched: the main phase opens.
/// </summary>
public class GameClientState_Turn_BeginEventDispatched : GameClientState<GameClientState_Turn_BeginEventDispatched>
{
	public GameClientState_Turn_BeginEventDispatched(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		base.GameClient.PostStateChange(typeof(GameClientState_Turn_Main));
	}
}
