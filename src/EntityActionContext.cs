/*
 * Abstract base for the data attached to an entity action. Subclasses write and read it as binary,
 * may persist attributes and elements through the serializer interfaces, and may resolve
 * references in Load.
 */
using Cyrotor.Serialization;
using System;
using System.IO;

public abstract class EntityActionContext : ISerializable, IDisposable
{
	public EntityActionContext()
	{
	}


	public abstract void Serialize(BinaryWriter writer);


	public abstract void Deserialize(BinaryReader reader);


	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}


	/// <summary>
	/// Returns true by default. Subclasses chain to it and return false when they cannot restore
	/// their references.
	/// </summary>
	public virtual bool Load()
	{
		return true;
	}


	public virtual void Dispose()
	{
	}
}
