/*
 * Planet constructible context that also records the empire action that started it: its
 * definition, the privateering flag and the initiating fleet. The fleet is kept by GUID in both
 * the store and binary forms. Load restores it to a Fleet after the base has restored the planet.
 * The game node is the planet's star system node.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System.IO;

public class EntityActionContext_InitiatedPlanetConstructible : EntityActionContext_PlanetConstructible, IEntityActionContext_InitiatedAction
{
	/// <summary>
	/// GUID of the initiating fleet. Only the constructor and the two deserialization paths set it,
	/// and InitiatorFleet's setter does not touch it.
	/// </summary>
	private GameEntityGUID initiatorFleetGUID;

	/// <summary>
	/// fleet must not be null, because its flag and GUID are read here.
	/// </summary>
	public EntityActionContext_InitiatedPlanetConstructible(Planet planet, StaticString constructibleName, InitiateEmpireActionFleetActionDefinition initiateActionDefinition, Fleet fleet) : base(planet, constructibleName)
	{
		this.InitiateActionDefinition = initiateActionDefinition;
		this.IsPrivateering = fleet.IsPrivateering;
		this.InitiatorFleet = fleet;
		this.initiatorFleetGUID = fleet.GUID;
	}


	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	protected EntityActionContext_InitiatedPlanetConstructible()
	{
	}

	
	/// <summary>
	/// This class has no version check. It always reports false and discards any value assigned.
	/// </summary>
	public bool IsOutdated { get { return false; } set { } }


	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		this.IsPrivateering = serializer.SerializeAttribute<bool>("IsPrivateers", this.IsPrivateering);
		// Stores the fleet GUID next to the privateering flag, after the base attributes.
		this.initiatorFleetGUID = serializer.SerializeAttribute<GameEntityGUID>("InitiatorFleetGUID", this.initiatorFleetGUID);
	}


	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		EntityActionDefinition entityActionDefinition = (EntityActionDefinition)serializer.SerializeElement<DatabaseElementSerializer<EntityActionDefinition>>("InitiateActionDefinitionReference", new DatabaseElementSerializer<EntityActionDefinition>(this.InitiateActionDefinition, Databases.GetDatabase<EntityActionDefinition>(false)));
		this.InitiateActionDefinition = entityActionDefinition as InitiateEmpireActionFleetActionDefinition;
	}

	public InitiateEmpireActionFleetActionDefinition InitiateActionDefinition { get; private set; }

	public bool IsPrivateering { get; set; }

	public GameNode GameNode
	{
		get
		{
			if (this.Planet == null)
			{
				return null;
			}
			return this.Planet.StarSystemNode;
		}
	}

	public Fleet InitiatorFleet { get; private set; }
	

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}

		// An invalid fleet GUID fails the load, and the method logs an error.
		if (!this.initiatorFleetGUID.IsValid)
		{
			Game.LogError("{0} has an invalid InitiatorFleetGUID", new object[] { this.GetType() });
			return false;
		}

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);

		Fleet fleet;

		// A fleet missing from the repository does not fail the load. InitiatorFleet stays null
		// after deserialization, and the method still returns true.
		if (gameEntityRepositoryService.TryGetValue<Fleet>(this.initiatorFleetGUID, out fleet))
		{
			this.InitiatorFleet = fleet;
		}

		return true;
	}


	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);

		// After the base data it writes the definition name, the flag and the fleet GUID.
		// Deserialize reads them back in that order.
		writer.Write((string)this.InitiateActionDefinition.Name);
		writer.Write(this.IsPrivateering);
		writer.Write(this.initiatorFleetGUID);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);

		string entityActionDefinitionName = reader.ReadString();
		this.InitiateActionDefinition = EntityActionDefinition.GetEntityActionDefinition(entityActionDefinitionName) as InitiateEmpireActionFleetActionDefinition;
		Game.AssertNotNull(this.InitiateActionDefinition);

		this.IsPrivateering = reader.ReadBoolean();
		this.initiatorFleetGUID = reader.ReadUInt64();
	}
}
