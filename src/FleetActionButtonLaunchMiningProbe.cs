/*
 * Shows a mining-probe fleet button with the fleet's probe stock. Clicking it selects the star
 * system the fleet is at in the galaxy view instead of posting an order. The button is unavailable
 * while a star system node is focused in the game window, which is checked through a lazily
 * fetched weak reference to that service.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Localization;
using UnityEngine;
public class FleetActionButtonLaunchMiningProbe : FleetActionButton
{
	private GuiProbeBasedFleetAction guiEntityAction;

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
		guiEntityAction = new GuiLaunchMiningProbeFleetAction(base.EntityActionDefinition as LaunchMiningProbeFleetActionDefinition);
		((GuiLaunchMiningProbeFleetAction)(object)guiEntityAction).RefreshFromFleet(base.Fleet);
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
		// Added on top of the base check: a focused star system node disables the button. With no
		// service available, this check is skipped.
		if (GameWindowService != null && GameWindowService.FocusedStarSystemNode != null)
		{
			return false;
		}
		return true;
	}

	protected override void OnClick()
	{
		// The node at the fleet's position must be a star system node; otherwise the cast yields
		// null and the assertion fails.
		StarSystemNode starSystemNode = Gui.Game.Galaxy.GameNodes[base.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
		Game.AssertNotNull(starSystemNode);
		IViewService service = Services.GetService<IViewService>();
		GalaxyView galaxyView = service.CurrentView as GalaxyView;
		Gui.AssertNotNull(galaxyView);
		Gui.AssertNotNull(service);
		Gui.AssertNotNull(service.CurrentView);
		Gui.PlaySound(2487123267u);
		galaxyView.SelectGameNode(starSystemNode);
		// Re-runs the checks so the focused-system rule is applied after the selection.
		Refresh();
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
}
