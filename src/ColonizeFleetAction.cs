/*
 * Colonizes a target planet using a fleet's colony ship. On the server, ServerInitialize reserves
 * GUIDs for the new star system, colonized planet, hangar and propaganda entity, and records a
 * colony that can supply growth through migration. These IDs travel through both binary and
 * attribute serialization. ClientInitialize marks the planet as being colonized. ClientTerminate
 * clears that mark and calls ColonizePlanet, which builds the colony with the reserved IDs, links
 * the growth provider, destroys the colony ship and notifies contextual diplomacy. A repository
 * listener cancels the action if the target planet is removed.
 */
using System.IO;
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class ColonizeFleetAction : FleetActionWithFeedback
{
	public static readonly Cyrotor.StaticString ActionDefinitionReference = new Cyrotor.StaticString("ColonizeFleetAction");
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public ColonizeFleetAction(ulong entityActionID, ColonizeFleetActionDefinition definition, Fleet initiator, EntityActionContext_Planet context) : base(entityActionID, definition, initiator, context)
	{
	}
	
	protected ColonizeFleetAction() : base()
	{
	}

	public EntityActionContext_Planet Context_Planet
	{
		get { return this.Context as EntityActionContext_Planet; }
	}

	public GameEntityGUID HangarGUID { get; set; }

	public GameEntityGUID ColonizedStarSystemGUID { get; set; }

	public GameEntityGUID ColonizedPlanetGUID { get; set; }

	public GameEntityGUID PropagandaGUID { get; set; }

	/// <summary>
	/// Left at its default when no migration colony is found; ColonizePlanet checks IsValid before
	/// using it.
	/// </summary>
	public GameEntityGUID GrowthProviderGUID { get; private set; }

	/// <summary>
	/// The state passed to GUID generation in ServerInitialize; subclasses may override it.
	/// </summary>
	protected virtual StarSystemState StarSystemState
	{
		get { return global::StarSystemState.Outpost; }
	}

	/// <summary>
	/// Deserialize must read these fields back in this exact order.
	/// </summary>
	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.HangarGUID);
		writer.Write(this.ColonizedStarSystemGUID);
		writer.Write(this.ColonizedPlanetGUID);
		writer.Write(this.PropagandaGUID);
		writer.Write(this.GrowthProviderGUID);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.HangarGUID = reader.ReadUInt64();
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
		this.ColonizedPlanetGUID = reader.ReadUInt64();
		this.PropagandaGUID = reader.ReadUInt64();
		this.GrowthProviderGUID = reader.ReadUInt64();
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		// Subscribed here and detached in Release.
		gameEntityRepositoryService.GameEntityRepositoryChange += GameEntityRepositoryService_GameEntityRepositoryChange;
		return true;
	}

	public override void Release()
	{
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.GameEntityRepositoryChange -= GameEntityRepositoryService_GameEntityRepositoryChange;
			gameEntityRepositoryService = null;
		}
		base.Release();
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		var planet = this.Context_Planet.Planet;
		var agency = this.Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		GameEntityGUID colonizedStarSystemGUID;
		GameEntityGUID colonizedPlanetGUID;
		GameEntityGUID hangarGUID;
		GameEntityGUID propagandaGUID;
		// If GUIDs cannot be reserved, server initialization fails and none of the properties are
		// set.
		if (!agency.GetOrGenerateGUIDsForColonization(planet, this.StarSystemState, out colonizedStarSystemGUID, out colonizedPlanetGUID, out hangarGUID, out propagandaGUID))
		{
			return false;
		}
		this.ColonizedStarSystemGUID = colonizedStarSystemGUID;
		this.ColonizedPlanetGUID = colonizedPlanetGUID;
		this.HangarGUID = hangarGUID;
		this.PropagandaGUID = propagandaGUID;
		// The growth provider is chosen from the colonies reachable from the planet's star system
		// node.
		var colonyWhichProvidesGrowthViaMigration = agency.GetMostSuitableColonyForOutpostMigration(planet.StarSystemNode);
		if (colonyWhichProvidesGrowthViaMigration != null)
		{
			this.GrowthProviderGUID = colonyWhichProvidesGrowthViaMigration.GUID;
		}
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.HangarGUID = serializer.SerializeAttribute<GameEntityGUID>("HangarGUID", this.HangarGUID);
		this.ColonizedStarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("ColonizedStarSystemGUID", this.ColonizedStarSystemGUID);
		this.ColonizedPlanetGUID = serializer.SerializeAttribute<GameEntityGUID>("ColonizedPlanetGUID", this.ColonizedPlanetGUID);
		this.PropagandaGUID = serializer.SerializeAttribute<GameEntityGUID>("PropagandaGUID", this.PropagandaGUID);
		this.GrowthProviderGUID = serializer.SerializeAttribute<GameEntityGUID>("GrowthProviderGUID", this.GrowthProviderGUID);
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		this.Context_Planet.Planet.MarkAsBeingColonized(this.Fleet.Empire);
		this.Fleet.OnPlanetColonized(this.Context_Planet.Planet, this.EstimatedTimeOfDeparture, this.EstimatedTimeOfArrival);
	}

	protected override void ClientTerminate()
	{
		Game.AssertNotNull(this.Context_Planet);
		var planet = this.Context_Planet.Planet;
		planet.MarkAsBeingColonized(null);
		this.ColonizePlanet(planet);
		base.ClientTerminate();
	}

	protected virtual bool ColonizePlanet(Planet planet)
	{
		// The colony ship is chosen by the definition. If there is none, an error is logged and
		// the method returns false before anything is colonized.
		var ship = (this.Definition as ColonizeFleetActionDefinition).GetColonizer(this.Fleet);
		if (ship == null)
		{
			Game.LogError("Could not retrieve Colony ship in {0}", this.Fleet);
			return false;
		}
		var agency = this.Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		var transitingPopulation = ship.PopulationOnBoard;
		// On failure, the method returns before the ship is destroyed.
		if (!agency.ColonizePlanetAndStarSystem(planet, this.ColonizedStarSystemGUID, this.ColonizedPlanetGUID, this.HangarGUID, transitingPopulation, global::StarSystemState.Outpost, null, ColonizationContext.ColonizationByFleet, false))
		{
			return false;
		}
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		// If the new system cannot be found, an error is logged, but the ship is still destroyed
		// and the method still returns true; only the growth link and the diplomacy notification
		// are skipped.
		if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(this.ColonizedStarSystemGUID, out colonizedStarSystem))
		{
			Game.LogError("Could not retrieve entity #{0}", this.ColonizedStarSystemGUID);
		}
		else if (this.GrowthProviderGUID.IsValid)
		{
			ColonizedStarSystem colonizedStarSystemProvidingGrowth;
			if (gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(this.GrowthProviderGUID, out colonizedStarSystemProvidingGrowth))
			{
				colonizedStarSystem.SetColonyWhichProvidesGrowthViaMigration(colonizedStarSystemProvidingGrowth);
			}
			else
			{
				Game.LogWarning("Could not retrieve entity #{0}", this.GrowthProviderGUID);
			}
		}
		var agency2 = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency2);
		agency2.DestroyShip(ship, true, true, true, -1, false);
		if (colonizedStarSystem != null)
		{
			var contextualDiplomacy = Services.GetService<IContextualDiplomacyService>();
			Game.AssertNotNull(contextualDiplomacy);
			contextualDiplomacy.NotifySystemColonized(colonizedStarSystem);
		}
		return true;
	}

	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		// Only removal of the entity whose GUID matches the target planet cancels the action.
		if (e.Action == GameEntityRepositoryChangeAction.Remove && this.Context_Planet != null && (GameEntityGUID)e.GameEntityGuid == this.Context_Planet.GUID)
		{
			this.CancelAction(false);
		}
	}
}
