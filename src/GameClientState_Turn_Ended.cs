/// <summary>
/// The end-of-turn passes are over.
/// </summary>
public class GameClientState_Turn_Ended : GameClientState<GameClientState_Turn_Ended>
{
	public GameClientState_Turn_Ended(GameClient gameClient) : base(gameClient)
	{
	}
}
