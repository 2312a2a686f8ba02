/*
 * While a privateer action runs, the toggle is enabled only if the action can be stopped. A sound
 * plays on start.
 */
using Cyrotor.Unity.Gui;

public class FleetActionTogglePrivateer : FleetActionToggle
{
	protected override void DoRefresh()
	{
		base.DoRefresh();
		PrivateerFleetAction privateerFleetAction = GetEntityAction() as PrivateerFleetAction;
		if (privateerFleetAction != null)
		{
			// Earlier failures are cleared so that only the reasons from CanBeStopped reach the
			// tooltip.
			failureInfos.Clear();
			fleetActionItem.SetEnable(privateerFleetAction.CanBeStopped(failureInfos));
			RefreshTooltip();
		}
	}
	protected override void StartEntityAction()
	{
		base.StartEntityAction();
		Gui.PlaySound(2876391155u);
	}
}
