/// <summary>
/// The elections of the turn are over.
/// </summary>
public class GameClientState_Turn_ElectionsFinished : GameClientState<GameClientState_Turn_ElectionsFinished>
{
	public GameClientState_Turn_ElectionsFinished(GameClient gameClient) : base(gameClient)
	{
	}
}
