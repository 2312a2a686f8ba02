/// <summary>
/// The turn is locked: no more player orders.
/// </summary>
public class GameClientState_Turn_FinishedAndLocked : GameClientState<GameClientState_Turn_FinishedAndLocked>
{
	public GameClientState_Turn_FinishedAndLocked(GameClient gameClient) : base(gameClient)
	{
	}
}
