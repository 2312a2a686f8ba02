/*
 * Auto-explore toggle. While no action runs, it disables itself and records why when the
 * definition finds no valid destination. Starting plays a sound. Cancelling reissues the running
 * action's path as a go-to order instead of a plain cancel.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class FleetActionToggleAutoExplore : FleetActionToggle
{
	public AutoExploreFleetActionDefinition AutoExploreFleetActionDefinition
	{
		get
		{
			return EntityActionDefinition as AutoExploreFleetActionDefinition;
		}
	}
	protected override void DoRefresh()
	{
		base.DoRefresh();
		if (GetEntityAction() == null)
		{
			if (!AutoExploreFleetActionDefinition.CanFindValidDestination(Fleet))
			{
				fleetActionItem.SetEnable(false);
				// Outside orbit, the next node on the path is checked. If the empire has not yet
				// revealed it, NextNodeUnknown is added before NoExplorableNode.
				if (!Fleet.Position.IsInOrbit)
				{
					IPositioningService service = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
					Gui.AssertNotNull(service);
					GameNode gameNode = service.GetGameNode(Fleet.Position.NextValidNodePosition);
					Gui.AssertNotNull(gameNode);
					if (gameNode.Exploration[Fleet.Empire] < EntityExploration.State.Revealed)
					{
						FailureInfo.Add(FailureFlags.NextNodeUnknown, failureInfos);
					}
				}
				FailureInfo.Add(FailureFlags.NoExplorableNode, failureInfos);
			}
			RefreshTooltip();
		}
	}
	protected override void StartEntityAction()
	{
		base.StartEntityAction();
		Gui.PlaySound(2696347772u);
	}
	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		// Auto-explore needs no context arguments, so an empty array is passed.
		return EntityActionDefinition.BuildEntityActionContext(Fleet, new object[0]);
	}
	protected override void CancelEntityAction(EntityAction entityAction)
	{
		AutoExploreFleetAction autoExploreFleetAction = entityAction as AutoExploreFleetAction;
		EntityActionContext_GalaxyPath galaxyPathContext = autoExploreFleetAction.Context_GalaxyPath;
		// A new path context is built from the running action's path with the flag false. It is
		// posted as a go-to order for the same fleet by the active player controller.
		EntityActionContext_GalaxyPath context = new EntityActionContext_GalaxyPath(galaxyPathContext.Path, false);
		Game.AssertNotNull(context);
		OrderEntityAction order = new OrderEntityAction(PlayerEmpire.Index, GoToFleetActionDefinition.ActionDefinitionReference, Fleet, context);
		IPlayerControllerRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		service.ActivePlayerController.PostOrder(order);
	}
}
