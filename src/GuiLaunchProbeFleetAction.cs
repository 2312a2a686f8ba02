/// <summary>
/// GUI wrapper for the generic probe launch fleet action; each fleet refresh recomputes the
/// movement point cost from the definition's movement cost rule.
/// </summary>
public class GuiLaunchProbeFleetAction : GuiProbeBasedFleetAction
{
	public GuiLaunchProbeFleetAction(LaunchProbeFleetActionDefinition definition)
		: base(definition)
	{
	}

	public override void RefreshFromFleet(Fleet fleet)
	{
		base.RefreshFromFleet(fleet);
		LaunchProbeFleetActionDefinition launchProbeFleetActionDefinition = this.EntityActionDefinition as LaunchProbeFleetActionDefinition;
		this.MovementPointCost = launchProbeFleetActionDefinition.MovementCost.GetMovementCost(fleet, this.EntityActionDefinition);
	}
}
