/*
 * Shows a probe-launch fleet button that displays the fleet's probe stock. On click, it switches
 * the cursor to a probe launching cursor bound to the fleet, leaving targeting to that cursor.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Localization;
using UnityEngine;
public class FleetActionButtonInitiateLaunchProbe : FleetActionButton
{
	private GuiProbeBasedFleetAction guiEntityAction;

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		// The stock label is built only here. For example, a stock of 2 and a maximum of 5 are
		// passed as the two arguments of the localized format.
		guiEntityAction = new GuiLaunchProbeFleetAction(base.EntityActionDefinition as LaunchProbeFleetActionDefinition);
		guiEntityAction.RefreshFromFleet(base.Fleet);
		base.fleetActionItem.ActionPointGroup.Visible = false;
		base.fleetActionItem.ExecutionStockGroup.Visible = true;
		base.fleetActionItem.SetExecutionLabel(string.Format(Gui.Localize("%ExecutionStockFormat"), guiEntityAction.ProbeStock, guiEntityAction.MaxProbeStock));
	}

	protected override void OnClick()
	{
		base.OnClick();
		ICursorService service = Services.GetService<ICursorService>();
		service.ChangeCursor(typeof(ProbeLaunchingCursor), base.Fleet);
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
