/*
 * Game node context for an initiated empire action that also records the action definition and a
 * privateering flag. The store keeps the flag as an IsPrivateers attribute and the definition as a
 * database reference. The binary form writes the definition by name and looks it up by name when
 * read. Store data below version 1 is marked outdated.
 */
using Cyrotor.Serialization;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor;

/// <summary>
/// Current store version is 1. Data from version 0 gets IsOutdated set in SerializeAttributes.
/// </summary>
[SerializationVersion(1)]
public class EntityActionContext_InitiatedAction : EntityActionContext_GameNode, IEntityActionContext_InitiatedAction
{
	public EntityActionContext_InitiatedAction(GameNode node, InitiateEmpireActionFleetActionDefinition initiateActionDefinition, bool isPrivateering) : base(node)
	{
		this.InitiateActionDefinition = initiateActionDefinition;
		this.IsPrivateering = isPrivateering;
	}


	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_InitiatedAction()
	{
	}

	
	public bool IsOutdated { get; set; }


	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		this.IsPrivateering = serializer.SerializeAttribute<bool>("IsPrivateers", this.IsPrivateering);

		// The version is that of the data being processed. Nothing here ever resets IsOutdated to
		// false.
		uint version = versionProvider.GetVersionNumber();

		if (version < 1)
		{
			this.IsOutdated = true;
		}
	}


	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// The definition goes through a database-backed element serializer. The as cast turns a
		// definition that is not an initiate action into null.
		EntityActionDefinition entityActionDefinition = (EntityActionDefinition)serializer.SerializeElement<DatabaseElementSerializer<EntityActionDefinition>>("InitiateActionDefinitionReference", new DatabaseElementSerializer<EntityActionDefinition>(this.InitiateActionDefinition, Databases.GetDatabase<EntityActionDefinition>(false)));
		this.InitiateActionDefinition = entityActionDefinition as InitiateEmpireActionFleetActionDefinition;
	}

	public InitiateEmpireActionFleetActionDefinition InitiateActionDefinition { get; private set; }

	public bool IsPrivateering { get; set; }


	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);

		// Requires a non-null definition. It is written by name, after the base GUID and before
		// the flag.
		writer.Write((string)this.InitiateActionDefinition.Name);
		writer.Write(this.IsPrivateering);
	}

	
	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);

		string entityActionDefinitionName = reader.ReadString();
		// Looks the definition up by name. The result is null, and the assertion fires, if the
		// name is unknown or the definition has another type.
		this.InitiateActionDefinition = EntityActionDefinition.GetEntityActionDefinition(entityActionDefinitionName) as InitiateEmpireActionFleetActionDefinition;
		Game.AssertNotNull(this.InitiateActionDefinition);

		this.IsPrivateering = reader.ReadBoolean();
	}
}
