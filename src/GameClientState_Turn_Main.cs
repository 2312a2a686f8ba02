/// <summary>
/// Main phase of the turn: the player plays.
/// </summary>
public class GameClientState_Turn_Main : GameClientState<GameClientState_Turn_Main>
{
	public GameClientState_Turn_Main(GameClient gameClient) : base(gameClient)
	{
	}
}
