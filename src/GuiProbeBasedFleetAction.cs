using System;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Fleet action shown with a probe stock: how many probes the fleet's ships carry of the action's
/// resource, and the fleet's cap. Subclasses name the resource and set the movement cost.
/// </summary>
public class GuiProbeBasedFleetAction : GuiEntityAction
{
	public GuiProbeBasedFleetAction(EntityActionDefinition definition) : base(definition, GuiEntityAction.ActionCategory.CategoryFleetAction)
	{
	}

	public virtual StaticString MaximumStockPropertyName
	{
		get
		{
			return SimulationProperties.Fleet.MaximumShipProbeStock;
		}
	}

	public virtual StaticString ResourceName
	{
		get
		{
			return DepartmentOfTheTreasury.Resources.ShipProbe;
		}
	}

	public float MovementPointCost { get; protected set; }

	public int ProbeStock { get; private set; }

	public int MaxProbeStock { get; private set; }

	/// <summary>
	/// Counts the probes carried by every ship, hero included; each ship's stock is floored so a
	/// partial probe does not count.
	/// </summary>
	public virtual void RefreshFromFleet(Fleet fleet)
	{
		this.ProbeStock = 0;
		this.MaxProbeStock = 0;
		if (fleet == null || fleet.Empire == null)
		{
			return;
		}
		DepartmentOfTheTreasury agency = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (agency != null)
		{
			float stock = 0f;
			foreach (Ship ship in fleet.ShipsIncludingHero)
			{
				float value;
				if (agency.TryGetResourceStockValue(ship.SimulationObject, this.ResourceName, out value, true))
				{
					stock += (float)Math.Floor(value);
				}
			}
			this.ProbeStock = (int)stock;
		}
		this.MaxProbeStock = (int)Math.Floor(fleet.GetPropertyValue(this.MaximumStockPropertyName));
	}
}
