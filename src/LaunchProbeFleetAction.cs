/*
 * Launches a free-moving probe from a fleet in a given direction. ServerInitialize computes which
 * ship pays the movement and resource costs and generates the probe GUID. ClientInitialize charges
 * that ship and creates the probe at the fleet's position, using the context's vector as its
 * direction. It then gives the probe the empire's base lifetime and active vision, raises a launch
 * event and starts it moving.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System.IO;
using UnityEngine;

public class LaunchProbeFleetAction : FleetAction
{
	public static readonly StaticString ActionDefinitionReference = "LaunchProbeFleetAction";

	/// <summary>
	/// Holds the paying ship's GUID plus its movement and resource costs; when it is null, nothing
	/// is charged.
	/// </summary>
	private FleetActionShipComputedCosts fleetShipComputedCosts;

	public EntityActionContext_Vector Context_Vector
	{
		get
		{
			return this.Context as EntityActionContext_Vector;
		}
	}

	public GameEntityGUID ProbeGUID
	{
		get;
		private set;
	}

	public int ExtraLifetime
	{
		get;
		private set;
	}

	public Ship ShipWhichWillPayMovementRelatedCosts
	{
		get
		{
			// Matches the stored payer GUID among the ships, the hero included, and returns null
			// when no ship matches.
			foreach (Ship ship in this.Fleet.ShipsIncludingHero)
			{
				if (ship.GUID == this.fleetShipComputedCosts.ShipGUID)
				{
					return ship;
				}
			}
			return null;
		}
	}

	public LaunchProbeFleetActionDefinition LaunchProbeFleetActionDefinition
	{
		get
		{
			return this.Definition as LaunchProbeFleetActionDefinition;
		}
	}

	public LaunchProbeFleetAction(ulong entityActionID, LaunchProbeFleetActionDefinition definition, Fleet initiator, EntityActionContext_Vector context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected LaunchProbeFleetAction()
		: base()
	{
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// Must mirror Deserialize: base state, then GUID, then costs.
		writer.Write(this.ProbeGUID);
		FleetActionShipComputedCosts.Serialize(writer, this.fleetShipComputedCosts);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.ProbeGUID = reader.ReadUInt64();
		this.fleetShipComputedCosts = FleetActionShipComputedCosts.Deserialize(reader);
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		FleetActionShipComputedCosts fleetActionShipComputedCosts = null;
		// If the costs cannot be computed, initialization fails before any GUID is generated.
		if (!this.LaunchProbeFleetActionDefinition.MovementCost.ComputeShipCost(this.Fleet, this.Definition, out fleetActionShipComputedCosts))
		{
			return false;
		}
		this.fleetShipComputedCosts = fleetActionShipComputedCosts;
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		this.ProbeGUID = service.GenerateGUID();
		return this.ProbeGUID.IsValid;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		if (this.fleetShipComputedCosts != null)
		{
			Ship shipWhichWillPayMovementRelatedCosts = this.ShipWhichWillPayMovementRelatedCosts;
			Game.AssertNotNull(shipWhichWillPayMovementRelatedCosts);
			// Adds the cost to the movement already spent; for example, 0 plus 2 gives 2.
			shipWhichWillPayMovementRelatedCosts.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, shipWhichWillPayMovementRelatedCosts.SpentMovement + this.fleetShipComputedCosts.MovementPointsCost);
			DepartmentOfTheTreasury agency = this.Fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(agency);
			ICostResolutionContext costResolutionContext = shipWhichWillPayMovementRelatedCosts;
			Game.AssertNotNull(shipWhichWillPayMovementRelatedCosts);
			for (int i = 0; i < this.fleetShipComputedCosts.ComputedCosts.Length; i++)
			{
				EntityActionComputedCost entityActionComputedCost = this.fleetShipComputedCosts.ComputedCosts[i];
				Game.AssertNotNull(entityActionComputedCost);
				// Costs are withdrawn as negative transfers; for example, 10 becomes -10. A failed
				// transfer is logged and does not stop the launch.
				float withdrawnAmount = -entityActionComputedCost.Value;
				if (!agency.TryTransferResources(costResolutionContext.StockLocationSimulationObject, entityActionComputedCost.ResourceName, withdrawnAmount))
				{
					Game.LogWarning("Cannot afford {0} {1} on {2}.", new object[]
					{
						withdrawnAmount,
						entityActionComputedCost.ResourceName,
						shipWhichWillPayMovementRelatedCosts
					});
				}
			}
			shipWhichWillPayMovementRelatedCosts.Refresh(false);
			this.Fleet.Refresh(false);
		}
		DepartmentOfDefense departmentOfDefense = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		Probe probe = departmentOfDefense.CreateProbe(this.ProbeGUID, this.Fleet.GalaxyPosition);
		// The previous position is forced to the launch point, so the previous and current
		// positions are equal at launch.
		probe.ForcePreviousGalaxyPosition(this.Fleet.GalaxyPosition);
		probe.Direction = this.Context_Vector.Vector;
		// The base lifetime is rounded to the nearest integer; for example, 3.6 becomes 4.
		probe.RemainingLifetime = Mathf.RoundToInt(this.Fleet.Empire.GetPropertyValue(SimulationProperties.Empire.ProbeBaseLifetime));
		probe.SetVisionActive(true, true);
		probe.SetVisionAndFogOfWarDirty();
		IEventService service = Services.GetService<IEventService>();
		// The launch event is skipped when no event service exists, but the probe is still moved.
		if (service != null)
		{
			service.Notify(new EventProbeLaunched(this.Fleet.Empire, this.Fleet, probe));
		}
		DepartmentOfTransportation departmentOfTransportation = this.Fleet.Empire.GetAgency<DepartmentOfTransportation>();
		Game.AssertNotNull(departmentOfTransportation);
		// Moving comes last, after the direction, lifetime and vision are set.
		departmentOfTransportation.MoveProbe(probe, true);
	}
}
