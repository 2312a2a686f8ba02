/*
 * Suppression action paid in empire manpower, with the cost taken from a senate property.
 * Affordability reads the empire's manpower stock property, and triggering applies the base effect
 * before posting a negative transfer order through the active player controller.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class RebellionSuppressionAction_InvestManpower : RebellionSuppressionAction
{
	public override Cyrotor.StaticString ResourceName => (Cyrotor.StaticString)"EmpireManpower";

	public RebellionSuppressionAction_InvestManpower(ColonizedStarSystem starSystem)
		: base(starSystem)
	{
	}

	public override void TriggerAction()
	{
		base.TriggerAction();
		// Rounded for the order while CanAffordCost compares the unrounded value: a cost of 10.4
		// is checked as 10.4 but 10 is withdrawn.
		int cost = Mathf.RoundToInt(GetCost());
		OrderTransferResource order = new OrderTransferResource(base.StarSystem.Empire.Index, ResourceName, -cost);
		IPlayerControllerRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		service.ActivePlayerController.PostOrder(order);
	}

	public override bool CanAffordCost()
	{
		float cost = GetCost();
		// Stock is read from the empire's simulation properties, not from the treasury as the
		// luxury action does.
		float propertyValue = ((SimulationObjectWrapper)base.StarSystem.Empire).GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
		return propertyValue >= cost;
	}

	public override float GetCost()
	{
		if (base.Senate == null)
		{
			// Infinity makes the affordability check fail when there is no senate.
			return float.PositiveInfinity;
		}
		return base.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionSuppressionActionInvestManpowerCost);
	}
}
