using Cyrotor.Unity.Game;

/// <summary>
/// A go-to whose destination is the nearest node left to explore; once there, the server sends the
/// fleet on towards the next one, until none is left.
/// </summary>
public class AutoExploreFleetAction : GoToFleetAction
{
	public AutoExploreFleetAction(ulong entityActionID, AutoExploreFleetActionDefinition definition, Fleet fleet, EntityActionContext_GalaxyPath context) : base(entityActionID, definition, fleet, context)
	{
	}

	public AutoExploreFleetAction()
	{
	}

	protected override void ServerOnDestinationReached(PlayerController playerController)
	{
		base.ServerOnDestinationReached(playerController);
		EntityActionContext nextContext = this.Definition.BuildEntityActionContext(this.Fleet, new object[0]);
		if (nextContext != null)
		{
			playerController.PostOrder(new OrderEntityAction(this.FleetEmpireIndex, this.Definition, this.Fleet, nextContext));
		}
		else
		{
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventFleetFinishedAutoExplore(this.Fleet.Empire, this.Fleet));
			}
		}
	}
}
