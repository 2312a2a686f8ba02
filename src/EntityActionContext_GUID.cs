/*
 * Context that carries only a game entity GUID and never resolves it to an entity. The GUID is
 * stored as a GUID attribute in the store and written as its raw value in binary.
 */
using Cyrotor.Serialization;
using System.IO;

public class EntityActionContext_GUID : EntityActionContext
{
	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_GUID()
	{
	}


	public EntityActionContext_GUID(GameEntityGUID guid)
	{
		// Only this constructor rejects an invalid GUID. The parameterless constructor and SetGUID
		// do not check it.
		if (!guid.IsValid)
		{
			throw new Cyrotor.Diagnostics.Exception("The given guid is invalid.");
		}

		this.GUID = guid;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public GameEntityGUID GUID { get; private set; }


	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.GUID);
	}


	public override void Deserialize(BinaryReader reader)
	{
		// Reads an eight-byte unsigned value and converts it to GameEntityGUID, in the same
		// position that Serialize writes it.
		this.GUID = reader.ReadUInt64();
	}


	public override string ToString()
	{
		return "GUID#" + this.GUID;
	}


	public void SetGUID(GameEntityGUID guid)
	{
		this.GUID = guid;
	}
}
