using Cyrotor.Unity.Framework;

/// <summary>
/// The turn is locked: no more player orders.
/// </summary>
public class GameClientState_Turn_FinishedAndLocked : GameClientState<GameClientState_Turn_FinishedAndLocked>
{
	public GameClientState_Turn_FinishedAndLocked(GameClient gameClient) : base(gameClient)
	{
	}

	/// <summary>
	/// As the server does at this point, the ground battles that are over are dropped.
	/// </summary>
	public override void End(bool abort)
	{
		base.End(abort);
		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		if (groundBattleRepositoryService != null)
		{
			groundBattleRepositoryService.ClearFinishedGroundBattles();
		}
	}
}
