/*
 * Launches a detection probe from a fleet toward a game node. ServerInitialize computes which ship
 * pays the movement and resource costs and generates a GUID for the probe, and both are serialized
 * with the action. ClientInitialize charges the paying ship and tells the fleet that the probe
 * left, with its departure and arrival times. ClientTerminate creates the probe at the node with
 * its vision active.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System.IO;

public class LaunchDetectionProbeFleetAction : FleetActionWithFeedback
{
	public static readonly StaticString ActionDefinitionReference = "LaunchDetectionProbeFleetAction";

	/// <summary>
	/// Holds the paying ship's GUID, its movement cost and its resource costs, set by
	/// ServerInitialize. When it is null, ClientInitialize charges nothing.
	/// </summary>
	private FleetActionShipComputedCosts fleetShipComputedCosts;

	public EntityActionContext_GameNode Context_GameNode
	{
		get
		{
			return this.Context as EntityActionContext_GameNode;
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
			// Linear search over the ships, the hero included; returns null if no ship has the
			// stored GUID, such as when the payer has left the fleet.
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

	public LaunchDetectionProbeFleetActionDefinition LaunchDetectionProbeFleetActionDefinition
	{
		get
		{
			return this.Definition as LaunchDetectionProbeFleetActionDefinition;
		}
	}

	public LaunchDetectionProbeFleetAction(ulong entityActionID, LaunchDetectionProbeFleetActionDefinition definition, Fleet initiator, EntityActionContext_GameNode context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected LaunchDetectionProbeFleetAction()
		: base()
	{
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// The field order must match Deserialize: base data, then probe GUID, then cost data.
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
		this.ProbeGUID = serializer.SerializeAttribute<GameEntityGUID>("ProbeGUID", this.ProbeGUID);
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		FleetActionShipComputedCosts fleetActionShipComputedCosts = null;
		if (!this.LaunchDetectionProbeFleetActionDefinition.MovementCost.ComputeShipCost(this.Fleet, this.Definition, out fleetActionShipComputedCosts))
		{
			return false;
		}
		this.fleetShipComputedCosts = fleetActionShipComputedCosts;
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		this.ProbeGUID = service.GenerateGUID();
		// A generated GUID that is not valid makes initialization fail.
		return this.ProbeGUID.IsValid;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		DepartmentOfTheTreasury agency = this.Fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(agency);
		if (this.fleetShipComputedCosts != null)
		{
			Ship shipWhichWillPayMovementRelatedCosts = this.ShipWhichWillPayMovementRelatedCosts;
			Game.AssertNotNull(shipWhichWillPayMovementRelatedCosts);
			// Movement is added to what the ship has already spent; for example, 2 spent plus a
			// cost of 3 leaves 5.
			shipWhichWillPayMovementRelatedCosts.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, shipWhichWillPayMovementRelatedCosts.SpentMovement + this.fleetShipComputedCosts.MovementPointsCost);
			ICostResolutionContext costResolutionContext = shipWhichWillPayMovementRelatedCosts;
			Game.AssertNotNull(shipWhichWillPayMovementRelatedCosts);
			for (int i = 0; i < this.fleetShipComputedCosts.ComputedCosts.Length; i++)
			{
				EntityActionComputedCost entityActionComputedCost = this.fleetShipComputedCosts.ComputedCosts[i];
				Game.AssertNotNull(entityActionComputedCost);
				// Each cost is negated into a withdrawal; for example, a cost of 20 transfers -20
				// from the ship's stock location. A shortfall only logs a warning, and the launch
				// continues.
				float withdrawalAmount = -entityActionComputedCost.Value;
				if (!agency.TryTransferResources(costResolutionContext.StockLocationSimulationObject, entityActionComputedCost.ResourceName, withdrawalAmount))
				{
					Game.LogWarning("Cannot afford {0} {1} on {2}.", new object[]
					{
						withdrawalAmount,
						entityActionComputedCost.ResourceName,
						shipWhichWillPayMovementRelatedCosts
					});
				}
			}
			// The ship and then the fleet are refreshed so the new spent movement and stock are
			// reflected.
			shipWhichWillPayMovementRelatedCosts.Refresh(false);
			this.Fleet.Refresh(false);
		}
		this.Fleet.OnDetectionProbeLaunched(this.Context_GameNode.GameNode, this.EstimatedTimeOfDeparture, this.EstimatedTimeOfArrival);
	}

	protected override void ClientTerminate()
	{
		GameNode gameNode = this.Context_GameNode.GameNode;
		Game.AssertNotNull(gameNode);
		Empire empire = this.Fleet.Empire;
		Game.AssertNotNull(empire);
		DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
		Game.AssertNotNull(agency);
		// A node holds at most one detection probe per empire, so none may already exist here for
		// this empire.
		Game.Assert(!gameNode.DetectionProbes.ContainsKey(empire.EmpireIndex));
		DetectionProbe detectionProbe = agency.CreateDetectionProbe(this.ProbeGUID, empire, gameNode);
		detectionProbe.SetVisionActive(true, true);
		detectionProbe.SetVisionAndFogOfWarDirty();
		base.ClientTerminate();
	}
}
