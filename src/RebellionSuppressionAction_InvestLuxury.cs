/*
 * Suppression action paid in the luxury resource that the star system names for rebellion, with
 * the cost taken from a senate property. Affordability compares that cost with the empire's stock,
 * and triggering applies the base effect before posting a transfer order through the active player
 * controller.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class RebellionSuppressionAction_InvestLuxury : RebellionSuppressionAction
{
	private DepartmentOfTheTreasury departmentOfTheTreasury;

	public override Cyrotor.StaticString ResourceName
	{
		get
		{
			return base.StarSystem.RebellionLuxuryResourceName;
		}
	}

	public RebellionSuppressionAction_InvestLuxury(ColonizedStarSystem starSystem) : base(starSystem)
	{
	}

	public override void TriggerAction()
	{
		base.TriggerAction();
		float cost = GetCost();
		// The negated cost makes the transfer a withdrawal; a cost of 50 posts -50.
		OrderTransferResource order = new OrderTransferResource(base.StarSystem.Empire.Index, ResourceName, 0f - cost);
		IPlayerControllerRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		service.ActivePlayerController.PostOrder(order);
	}

	public override bool CanAffordCost()
	{
		// Without a resource name the action is never affordable.
		if (Cyrotor.StaticString.IsNullOrEmpty(ResourceName))
		{
			return false;
		}
		if (departmentOfTheTreasury == null)
		{
			// Cached on first use and cleared in Release.
			departmentOfTheTreasury = base.StarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
		}
		float cost = GetCost();
		// The Try result is not checked; the comparison uses whatever resourceValue holds.
		departmentOfTheTreasury.TryGetResourceStockValue(base.StarSystem.Empire.SimulationObject, ResourceName, out var resourceValue, false);
		return resourceValue >= cost;
	}

	public override float GetCost()
	{
		if (base.Senate == null)
		{
			// Infinity makes every stock comparison fail, so an empire without a senate cannot
			// afford the action.
			return float.PositiveInfinity;
		}
		return base.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionSuppressionActionInvestLuxuryCost);
	}

	public override void Release()
	{
		base.Release();
		departmentOfTheTreasury = null;
	}
}
