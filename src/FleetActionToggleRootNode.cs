/*
 * Sets a fixed tooltip class before the base refresh fills the tooltip. It does nothing without a
 * tooltip.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class FleetActionToggleRootNode : FleetActionToggle
{
	private static readonly StaticString ReadOnlyTooltipClass = "RootNodeFleetAction";
	protected override void RefreshTooltip()
	{
		if (base.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		base.AgeTransform.AgeTooltip.Class = ReadOnlyTooltipClass;
		base.RefreshTooltip();
	}
}
