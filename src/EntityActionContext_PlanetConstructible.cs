/*
 * Planet context that adds the name of a constructible. The store keeps the name as a
 * ConstructibleName element alongside the base entity GUID attribute. The binary form writes the
 * planet GUID, then the name as a string.
 */
using Cyrotor.Serialization;
using System.IO;
using Cyrotor;

public class EntityActionContext_PlanetConstructible : EntityActionContext_Planet
{
	public EntityActionContext_PlanetConstructible(Planet planet, StaticString constructibleName) : base(planet)
	{
		this.ConstructibleName = constructibleName;
	}


	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	protected EntityActionContext_PlanetConstructible()
	{
	}


	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}


	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// The name is stored as an element after any base elements.
		this.ConstructibleName = serializer.SerializeElement<StaticString>("ConstructibleName", this.ConstructibleName);
	}

	public StaticString ConstructibleName { get; private set; }


	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);

		// The name is converted to string for writing. Deserialize reads it at the same position
		// and converts it back to StaticString.
		writer.Write((string)this.ConstructibleName);
	}


	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);

		this.ConstructibleName = (StaticString)reader.ReadString();
	}
}
