/// <summary>
/// The player has finished the turn; orders may still come.
/// </summary>
public class GameClientState_Turn_Finished : GameClientState<GameClientState_Turn_Finished>
{
	public GameClientState_Turn_Finished(GameClient gameClient) : base(gameClient)
	{
	}
}
