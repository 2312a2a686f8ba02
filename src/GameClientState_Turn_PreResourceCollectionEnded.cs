/// <summary>
/// The passes before resource collection are over.
/// </summary>
public class GameClientState_Turn_PreResourceCollectionEnded : GameClientState<GameClientState_Turn_PreResourceCollectionEnded>
{
	public GameClientState_Turn_PreResourceCollectionEnded(GameClient gameClient) : base(gameClient)
	{
	}
}
