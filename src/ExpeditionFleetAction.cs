using Cyrotor.Unity.Game;

/// <summary>
/// A fleet searches a curiosity of its system: the curiosity is marked in progress while the
/// feedback plays, and once the action ends the server has the fleet's empire discover it.
/// </summary>
public class ExpeditionFleetAction : FleetActionWithFeedback
{
	public ExpeditionFleetAction(ulong entityActionID, ExpeditionFleetActionDefinition definition, Fleet fleet, EntityActionContext_Curiosity context) : base(entityActionID, definition, fleet, context)
	{
	}

	public ExpeditionFleetAction()
	{
	}

	public EntityActionContext_Curiosity Context_Curiosity
	{
		get
		{
			return this.Context as EntityActionContext_Curiosity;
		}
	}

	public override void ServerTerminate()
	{
		base.ServerTerminate();
		Curiosity curiosity = this.Context_Curiosity.Curiosity;
		PlayerController server = this.Fleet.Empire.PlayerControllers.Server;
		if (curiosity != null && server != null)
		{
			server.PostOrder(new OrderDiscoverCuriosity(new GameEntityGUID[] { curiosity.GUID }, new Empire[] { this.Fleet.Empire }));
		}
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		Curiosity curiosity = this.Context_Curiosity.Curiosity;
		if (curiosity != null)
		{
			curiosity.MarkAsInProgress();
			this.Fleet.OnCuriosityExplored(curiosity, this.EstimatedTimeOfDeparture, this.EstimatedTimeOfArrival);
		}
	}
}
