/*
 * Fleet action entry for destroying a planet that reports how many turns remain until the fleet
 * can use it.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiDestroyPlanetFleetAction : GuiEntityAction, IPlanetDestructionInfosProvider
{
	public GuiDestroyPlanetFleetAction(DestroyPlanetFleetActionDefinition definition) : base(definition, GuiEntityAction.ActionCategory.CategoryFleetAction)
	{
	}

	public int RemainingChargeTurns { get; private set; }

	public void RefreshFromFleet(Fleet fleet)
	{
		// Starts at int.MaxValue and keeps the smallest non-negative value over all ships, hero
		// included. Negative values are skipped. For example, 3, -1 and 1 give 1, and a fleet with
		// no non-negative value keeps int.MaxValue.
		this.RemainingChargeTurns = int.MaxValue;
		foreach (Ship ship in fleet.ShipsIncludingHero)
		{
			int remainingChargeTurns = ship.GetRemainingChargeTurns();
			if (remainingChargeTurns >= 0 && remainingChargeTurns < this.RemainingChargeTurns)
			{
				this.RemainingChargeTurns = remainingChargeTurns;
			}
		}
	}
}
