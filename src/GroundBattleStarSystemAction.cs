using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Star system action of a ground battle on a colonized star system; its context holds the GUID of the
/// entity the battle is fought against. On its first server update it asks the server for the
/// battle between that fleet and the system, then ends.
/// </summary>
public class GroundBattleStarSystemAction : StarSystemAction, ISerializable
{
	public GroundBattleStarSystemAction(ulong entityActionID, GroundBattleStarSystemActionDefinition definition, ColonizedStarSystem initiator, EntityActionContext_GUID context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	public GroundBattleStarSystemAction()
	{
	}

	public GroundBattleStarSystemActionDefinition GroundBattleStarSystemActionDefinition
	{
		get
		{
			return base.Definition as GroundBattleStarSystemActionDefinition;
		}
	}

	public override void ServerUpdate(PlayerController playerController)
	{
		base.ServerUpdate(playerController);
		if (this.groundBattleRequested)
		{
			return;
		}
		this.groundBattleRequested = true;
		EntityActionContext_GUID context = this.Context as EntityActionContext_GUID;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (context != null && this.ColonizedStarSystem != null && gameEntityRepositoryService != null)
		{
			playerController.PostOrder(new OrderCreateGroundBattle(gameEntityRepositoryService.GenerateGUID(), this.ColonizedStarSystem, context.GUID));
		}
		this.SetAsWaitingForTerminationSignal();
		playerController.PostOrder(new OrderTerminateEntityAction(this.ColonizedStarSystem.Empire.Index, this.Id));
	}

	private bool groundBattleRequested;
}
