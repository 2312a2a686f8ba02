/*
 * Launches a mining probe from a fleet to a planet. ServerInitialize computes which ship pays the
 * movement and resource costs and generates the probe's GUID, and both travel through
 * serialization. ClientInitialize charges the paying ship and reports the launch to the fleet with
 * its departure and arrival times. ClientTerminate reads the fleet's mining-probe properties and
 * has the treasury create the probe on the planet before base termination.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System.IO;

public class LaunchMiningProbeFleetAction : FleetActionWithFeedback
{
	public static readonly StaticString ActionDefinitionReference = "LaunchMiningProbeFleetAction";

	/// <summary>
	/// Holds the paying ship's GUID with its movement and resource costs. When it is null, no
	/// charge is made in ClientInitialize.
	/// </summary>
	private FleetActionShipComputedCosts fleetShipComputedCosts;

	public EntityActionContext_Planet Context_Planet
	{
		get
		{
			return this.Context as EntityActionContext_Planet;
		}
	}

	public GameEntityGUID ProbeGUID
	{
		get;
		private set;
	}

	public Ship ShipWhichWillPayMovementRelatedCosts
	{
		get
		{
			// Searches the ships, the hero included, for the stored payer GUID and returns null if
			// none matches; it may only be read once the costs are set.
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

	public LaunchMiningProbeFleetActionDefinition LaunchMiningProbeFleetActionDefinition
	{
		get
		{
			return this.Definition as LaunchMiningProbeFleetActionDefinition;
		}
	}

	public LaunchMiningProbeFleetAction(ulong entityActionID, LaunchMiningProbeFleetActionDefinition definition, Fleet initiator, EntityActionContext_Planet context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected LaunchMiningProbeFleetAction()
		: base()
	{
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// Written in the same order that Deserialize reads: base state, then probe GUID, then cost
		// data.
		writer.Write(this.ProbeGUID);
		FleetActionShipComputedCosts.Serialize(writer, this.fleetShipComputedCosts);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.ProbeGUID = reader.ReadUInt64();
		this.fleetShipComputedCosts = FleetActionShipComputedCosts.Deserialize(reader);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Attribute serialization keeps only the GUID; the cost data goes only through the binary
		// path.
		this.ProbeGUID = serializer.SerializeAttribute<GameEntityGUID>("ProbeGUID", this.ProbeGUID);
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		FleetActionShipComputedCosts fleetActionShipComputedCosts = null;
		// Initialization fails when the cost computation fails, and no GUID is generated.
		if (!this.LaunchMiningProbeFleetActionDefinition.MovementCost.ComputeShipCost(this.Fleet, this.Definition, out fleetActionShipComputedCosts))
		{
			return false;
		}
		this.fleetShipComputedCosts = fleetActionShipComputedCosts;
		IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(entityRepositoryService);
		this.ProbeGUID = entityRepositoryService.GenerateGUID();
		// Initialization succeeds only if the generated GUID is valid.
		return this.ProbeGUID.IsValid;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		DepartmentOfTheTreasury departmentOfTheTreasury = this.Fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		if (this.fleetShipComputedCosts != null)
		{
			Ship shipWhichWillPayMovementRelatedCosts = this.ShipWhichWillPayMovementRelatedCosts;
			Game.AssertNotNull(shipWhichWillPayMovementRelatedCosts);
			// Spent movement grows by the cost; for example, 1 spent plus 4 gives 5.
			shipWhichWillPayMovementRelatedCosts.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, shipWhichWillPayMovementRelatedCosts.SpentMovement + this.fleetShipComputedCosts.MovementPointsCost);
			ICostResolutionContext costResolutionContext = shipWhichWillPayMovementRelatedCosts;
			Game.AssertNotNull(shipWhichWillPayMovementRelatedCosts);
			for (int i = 0; i < this.fleetShipComputedCosts.ComputedCosts.Length; i++)
			{
				EntityActionComputedCost entityActionComputedCost = this.fleetShipComputedCosts.ComputedCosts[i];
				Game.AssertNotNull(entityActionComputedCost);
				// Each cost is negated into a withdrawal; for example, 15 becomes -15 taken from
				// the ship's stock location. If the treasury refuses, only a warning is logged,
				// and the remaining costs are still taken.
				float transferAmount = -entityActionComputedCost.Value;
				if (!departmentOfTheTreasury.TryTransferResources(costResolutionContext.StockLocationSimulationObject, entityActionComputedCost.ResourceName, transferAmount))
				{
					Game.LogWarning("Cannot afford {0} {1} on {2}.", new object[]
					{
						transferAmount,
						entityActionComputedCost.ResourceName,
						shipWhichWillPayMovementRelatedCosts
					});
				}
			}
			shipWhichWillPayMovementRelatedCosts.Refresh(false);
			this.Fleet.Refresh(false);
		}
		this.Fleet.OnMiningProbeLaunched(this.Context_Planet.Planet, this.EstimatedTimeOfDeparture, this.EstimatedTimeOfArrival);
	}

	protected override void ClientTerminate()
	{
		// The cast truncates the lifetime property; for example, 4.7 gives 4.
		int lifetime = (int)this.Fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbeLifetime);
		float depositValueMultiplier = this.Fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbeDepositValueMultiplier);
		float planetStatsMultiplier = this.Fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbePlanetStatsMultiplier);
		float depletionPointsOnPlanet = this.Fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbeDepletionPointsOnPlanet);
		Planet planet = this.Context_Planet.Planet;
		Game.AssertNotNull(planet);
		DepartmentOfTheTreasury departmentOfTheTreasury = this.Fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		// The probe is created under the GUID generated by ServerInitialize, before base
		// termination runs.
		departmentOfTheTreasury.CreateMiningProbe(this.ProbeGUID, planet, lifetime, depositValueMultiplier, planetStatsMultiplier, depletionPointsOnPlanet);
		base.ClientTerminate();
	}
}
