/*
 * Refreshes an expedition fleet action from a fleet, replacing the movement point cost with the
 * expedition definition's own movement cost.
 */
using Cyrotor.Unity.Framework;

public class GuiExpeditionFleetAction : GuiProbeBasedFleetAction
{
	public GuiExpeditionFleetAction(ExpeditionFleetActionDefinition definition) : base(definition)
	{
	}

	public override void RefreshFromFleet(Fleet fleet)
	{
		// The base refresh runs first so the cost set below overrides whatever it set.
		base.RefreshFromFleet(fleet);
		ExpeditionFleetActionDefinition expeditionFleetActionDefinition = base.EntityActionDefinition as ExpeditionFleetActionDefinition;
		this.MovementPointCost = expeditionFleetActionDefinition.MovementCost.GetMovementCost(fleet, this.EntityActionDefinition);
	}
}
