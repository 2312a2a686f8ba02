/// <summary>
/// The turn-begin events were dispatched.
/// </summary>
public class GameClientState_Turn_BeginEventDispatched : GameClientState<GameClientState_Turn_BeginEventDispatched>
{
	public GameClientState_Turn_BeginEventDispatched(GameClient gameClient) : base(gameClient)
	{
	}
}
