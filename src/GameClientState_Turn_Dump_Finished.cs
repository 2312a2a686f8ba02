/// <summary>
/// The turn dump is written.
/// </summary>
public class GameClientState_Turn_Dump_Finished : GameClientState<GameClientState_Turn_Dump_Finished>
{
	public GameClientState_Turn_Dump_Finished(GameClient gameClient) : base(gameClient)
	{
	}
}
