using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Keeps the minor empires of the game and the fleets they hand over once their encounter is
/// over; a minor's fleet missions are the make-up of the fleets it has in play.
/// </summary>
public class MinorManager : GameAncillary, IMinorManagementService
{
	private readonly List<MinorEmpire> minorEmpires = new List<MinorEmpire>();

	private readonly List<MinorEmpire.FleetPendingTransfer> fleetsPendingTransfer = new List<MinorEmpire.FleetPendingTransfer>();

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IMinorManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IMinorManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public void RegisterMinorEmpire(MinorEmpire minorEmpire)
	{
		if (minorEmpire != null && !this.minorEmpires.Contains(minorEmpire))
		{
			this.minorEmpires.Add(minorEmpire);
		}
	}

	public void UnregisterMinorEmpire(MinorEmpire minorEmpire)
	{
		this.minorEmpires.Remove(minorEmpire);
	}

	public void AddFleetPendingTransfer(MinorEmpire.FleetPendingTransfer transfer)
	{
		if (transfer == null || transfer.Fleet == null)
		{
			return;
		}
		// A later transfer of the same fleet replaces the earlier one.
		this.fleetsPendingTransfer.RemoveAll(pending => pending.Fleet == transfer.Fleet);
		this.fleetsPendingTransfer.Add(transfer);
		transfer.Fleet.EncounterStateChanged -= this.Fleet_EncounterStateChanged;
		transfer.Fleet.EncounterStateChanged += this.Fleet_EncounterStateChanged;
	}

	/// <summary>
	/// Picks one of the minor's fleets at random and asks for the same ships: one design
	/// definition per ship whose design comes from the data.
	/// </summary>
	public MinorFleetMissionData PickMission(MinorEmpire minorEmpire)
	{
		List<MinorFleetMissionData> missions = new List<MinorFleetMissionData>();
		DepartmentOfDefense departmentOfDefense = (minorEmpire != null) ? minorEmpire.GetAgency<DepartmentOfDefense>() : null;
		IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
		if (departmentOfDefense != null && database != null)
		{
			foreach (Fleet fleet in departmentOfDefense.Fleets)
			{
				List<ShipDesignDefinition> neededShips = new List<ShipDesignDefinition>();
				foreach (Ship ship in fleet.Ships)
				{
					ShipDesignDefinition shipDesignDefinition;
					if (ship.ShipDesign != null && !string.IsNullOrEmpty(ship.ShipDesign.DefaultName) && database.TryGetValue(ship.ShipDesign.DefaultName, out shipDesignDefinition))
					{
						neededShips.Add(shipDesignDefinition);
					}
				}
				if (neededShips.Count > 0)
				{
					missions.Add(new MinorFleetMissionData(neededShips.ToArray()));
				}
			}
		}
		if (missions.Count == 0)
		{
			return new MinorFleetMissionData(null);
		}
		return missions[UnityEngine.Random.Range(0, missions.Count)];
	}

	protected override void Releasing()
	{
		for (int i = 0; i < this.fleetsPendingTransfer.Count; i++)
		{
			this.fleetsPendingTransfer[i].Fleet.EncounterStateChanged -= this.Fleet_EncounterStateChanged;
		}
		this.fleetsPendingTransfer.Clear();
		this.minorEmpires.Clear();
		base.Releasing();
	}

	/// <summary>
	/// Hands the fleet over the way the minor does for fleets that are not in an encounter.
	/// </summary>
	private void TransferFleet(MinorEmpire.FleetPendingTransfer transfer)
	{
		Fleet fleet = transfer.Fleet;
		Empire sourceEmpire = fleet.Empire;
		if (fleet.IsDestroyed || sourceEmpire == null || sourceEmpire == transfer.DestinationEmpire)
		{
			return;
		}
		DepartmentOfLabour departmentOfLabour = sourceEmpire.GetAgency<DepartmentOfLabour>();
		if (departmentOfLabour != null)
		{
			departmentOfLabour.ClientCancelActions(action => action.Initiator == fleet);
		}
		sourceEmpire.GetAgency<DepartmentOfDefense>().RemoveFleet(fleet);
		transfer.DestinationEmpire.GetAgency<DepartmentOfDefense>().AddFleet(fleet);
		fleet.BaseEmpire = transfer.DestinationEmpire;
		fleet.RefreshInfluence(false);
	}

	private void Fleet_EncounterStateChanged(object sender, EventArgs e)
	{
		Fleet fleet = sender as Fleet;
		if (fleet == null || fleet.IsInEncounter)
		{
			return;
		}
		fleet.EncounterStateChanged -= this.Fleet_EncounterStateChanged;
		for (int i = 0; i < this.fleetsPendingTransfer.Count; i++)
		{
			MinorEmpire.FleetPendingTransfer transfer = this.fleetsPendingTransfer[i];
			if (transfer.Fleet == fleet)
			{
				this.fleetsPendingTransfer.RemoveAt(i);
				this.TransferFleet(transfer);
				return;
			}
		}
	}
}
