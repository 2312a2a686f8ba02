/*
 * Shows a detection-probe fleet button with the fleet's probe stock. On click it posts the launch
 * order directly for the fleet at its current node, without asking for a target. The order's
 * ticket callback calls Refresh, so state and tooltip are recomputed once the ticket is raised.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class FleetActionButtonLaunchDetectionProbe : FleetActionButton
{
	private GuiProbeBasedFleetAction guiEntityAction;

	/// <summary>
	/// Weak reference fetched on first use of GameWindowService. The getter returns null while the
	/// service cannot be found.
	/// </summary>
	private Cyrotor.WeakReference<IGuiGameWindowService> gameWindowService;

	private IGuiGameWindowService GameWindowService
	{
		get
		{
			if (gameWindowService == null)
			{
				gameWindowService = Services.GetServiceWeakRef<IGuiGameWindowService>();
			}
			return (gameWindowService != null) ? gameWindowService.Target : null;
		}
	}

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		guiEntityAction = new GuiLaunchDetectionProbeFleetAction(base.EntityActionDefinition as LaunchDetectionProbeFleetActionDefinition);
		((GuiLaunchDetectionProbeFleetAction)(object)guiEntityAction).RefreshFromFleet(base.Fleet);
		base.fleetActionItem.ActionPointGroup.Visible = false;
		base.fleetActionItem.ExecutionStockGroup.Visible = true;
		base.fleetActionItem.SetExecutionLabel(string.Format(Gui.Localize("%ExecutionStockFormat"), guiEntityAction.ProbeStock, guiEntityAction.MaxProbeStock));
	}

	protected override bool CanBeExecuted()
	{
		if (!base.CanBeExecuted())
		{
			return false;
		}
		return true;
	}

	protected override void OnClick()
	{
		// The context pairs the fleet with its current game node, so no target selection is
		// involved.
		EntityActionContext entityActionContext = base.EntityActionDefinition.BuildEntityActionContext(base.Fleet, base.Fleet.GetGameNode());
		Game.AssertNotNull(entityActionContext);
		Order order = new OrderEntityAction(base.Fleet.Empire.Index, base.EntityActionDefinition, base.Fleet, entityActionContext);
		Ticket ticket;
		// The ticket itself is not kept; only the callback is used.
		Gui.GetActivePlayerController().PostOrder(order, out ticket, OrderEntityAction_TicketRaised);
	}

	protected override void RefreshTooltip()
	{
		if (!(base.AgeTransform.AgeTooltip == null))
		{
			base.AgeTransform.AgeTooltip.Class = guiEntityAction.TooltipClass;
			base.AgeTransform.AgeTooltip.Target = guiEntityAction;
			base.AgeTransform.AgeTooltip.Context = base.Entity;
			base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(base.EntityActionDefinition.Name), failureInfos);
		}
	}

	/// <summary>
	/// Recomputes enablement, tooltip and visibility after the posted order's ticket is raised.
	/// </summary>
	protected void OrderEntityAction_TicketRaised(object sender, TicketRaisedEventArgs args)
	{
		Refresh();
	}
}
