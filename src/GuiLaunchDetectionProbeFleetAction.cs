/*
 * Fleet action GUI for launching detection probes. It names the detection-probe resource and the
 * fleet stock-limit property used by the shared probe logic, and it recomputes the movement point
 * cost on each fleet refresh.
 */
using Cyrotor;

public class GuiLaunchDetectionProbeFleetAction : GuiProbeBasedFleetAction
{
	public GuiLaunchDetectionProbeFleetAction(LaunchDetectionProbeFleetActionDefinition definition)
		: base(definition)
	{
	}

	public override void RefreshFromFleet(Fleet fleet)
	{
		base.RefreshFromFleet(fleet);
		LaunchDetectionProbeFleetActionDefinition launchDetectionProbeFleetActionDefinition = this.EntityActionDefinition as LaunchDetectionProbeFleetActionDefinition;
		this.MovementPointCost = launchDetectionProbeFleetActionDefinition.MovementCost.GetMovementCost(fleet, this.EntityActionDefinition);
	}

	public override StaticString MaximumStockPropertyName
	{
		get { return SimulationProperties.Fleet.MaximumShipDetectionProbeStock; }
	}

	public override StaticString ResourceName
	{
		get { return DepartmentOfTheTreasury.Resources.ShipDetectionProbe; }
	}
}
