/*
 * The server chooses a new entity GUID for an obliterator projectile, and the binary
 * Serialize/Deserialize pair carries it to clients, so each client creates the projectile under
 * the same GUID. On the client, the fleet's defense agency creates the projectile at the fleet's
 * position, aimed at the context star system node at the fleet's projectile-speed property, and
 * transportation starts moving it. Each ship that has the shot-tracking properties has its
 * turns-since-shot reset and its shots-this-turn raised by one. Obliterator-role ships record the
 * current turn. An event goes to the firing empire and to each other major empire that sees the
 * node at Exposed or higher.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.IO;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class FireObliteratorFleetAction : FleetAction
{
	public FireObliteratorFleetAction(ulong entityActionID, FireObliteratorFleetActionDefinition definition, Fleet initiator, EntityActionContext_StarSystemNode context) : base(entityActionID, definition, initiator, context)
	{
	}

	protected FireObliteratorFleetAction()
	{
	}

	public static readonly StaticString ActionDefinitionReference = "FireObliteratorFleetAction";

	public EntityActionContext_StarSystemNode Context_StarSystemNode
	{
		get
		{
			return this.Context as EntityActionContext_StarSystemNode;
		}
	}

	public GameEntityGUID ProjectileGUID { get; private set; }

	public FireObliteratorFleetActionDefinition FireObliteratorFleetActionDefinition
	{
		get
		{
			return base.Definition as FireObliteratorFleetActionDefinition;
		}
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write((ulong)this.ProjectileGUID);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.ProjectileGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		this.ProjectileGUID = service.GenerateGUID();
		// Initialization fails if the repository hands back an invalid GUID, so no projectile is
		// created under it.
		return this.ProjectileGUID.IsValid;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		DepartmentOfDefense agency = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		GalaxyPosition galaxyPosition = this.Fleet.GalaxyPosition;
		StarSystemNode starSystemNode = this.Context_StarSystemNode.StarSystemNode;
		float propertyValue = this.Fleet.GetPropertyValue(SimulationProperties.Fleet.ObliteratorProjectileSpeed);
		ObliteratorProjectile planetObliteratorProjectile = agency.CreateObliteratorProjectile(this.ProjectileGUID, galaxyPosition, starSystemNode, propertyValue);
		DepartmentOfTransportation agency2 = this.Fleet.Empire.GetAgency<DepartmentOfTransportation>();
		Game.AssertNotNull(agency2);
		agency2.MoveObliteratorProjectile(planetObliteratorProjectile, true);
		foreach (Ship ship in this.Fleet.ShipsIncludingHero)
		{
			// The HasProperty checks limit the changes to ships that carry these simulation
			// properties. For example, shots-this-turn going from 1 to 2.
			if (ship.HasProperty(SimulationProperties.Ship.TurnsSinceObliteratorShot))
			{
				ship.SetPropertyBaseValue(SimulationProperties.Ship.TurnsSinceObliteratorShot, 0f);
			}
			if (ship.HasProperty(SimulationProperties.Ship.ObliteratorShotsThisTurn))
			{
				ship.SetPropertyBaseValue(SimulationProperties.Ship.ObliteratorShotsThisTurn, ship.GetPropertyValue(SimulationProperties.Ship.ObliteratorShotsThisTurn) + 1f);
			}
		}
		this.Fleet.Refresh(false);
		IEventService service = Services.GetService<IEventService>();
		Game.AssertNotNull(service);
		GameNode gameNode = this.Fleet.GetGameNode();
		Game.AssertNotNull(gameNode);
		service.Notify(new EventObliteratorFired(this.Fleet.Empire, this.Fleet, gameNode));
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		foreach (Ship ship2 in this.Fleet.ShipsIncludingHero)
		{
			if (ship2.ShipDesign.Role.Name == ShipRoleDefinition.ShipRoleObliterator)
			{
				ship2.TurnOfLastObliteratorFire = game.Turn;
			}
		}
		// The firing empire is skipped. The loop stops at the first entry that is not a
		// MajorEmpire, so only the major empires listed before it are checked for visibility.
		for (int i = 0; i < game.Empires.Length; i++)
		{
			MajorEmpire majorEmpire = game.Empires[i] as MajorEmpire;
			if (majorEmpire == this.Fleet.Empire)
			{
				continue;
			}
			if (majorEmpire == null)
			{
				break;
			}
			if (gameNode.Visibility[majorEmpire] >= EntityVisibility.Layer.Exposed)
			{
				service.Notify(new EventObliteratorFireObserved(majorEmpire, this.Fleet.Empire, gameNode));
			}
		}
	}
}
