/*
 * Context carrying a galaxy path and a flag that says whether the movement starts automatically.
 * The store keeps the flag as an attribute and the path as an element. The binary form writes the
 * path first, then the flag.
 */
using Cyrotor.Serialization;
using System.IO;

public class EntityActionContext_GalaxyPath : EntityActionContext
{
	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_GalaxyPath()
	{
		// An instance created for deserialization defaults to starting automatically, which
		// matches the public constructor's default argument.
		this.StartAutomatically = true;
	}


	public EntityActionContext_GalaxyPath(GalaxyPath path, bool startAutomatically = true)
	{
		if (path == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The given path cannot be null.");
		}

		this.Path = path;
		this.StartAutomatically = startAutomatically;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		this.StartAutomatically = serializer.SerializeAttribute<bool>("StartAutomatically", this.StartAutomatically);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		this.Path = serializer.SerializeElement<GalaxyPath>("Path", this.Path);
	}

	public GalaxyPath Path { get; private set; }

	public bool StartAutomatically { get; private set; }


	public override void Serialize(BinaryWriter writer)
	{
		// Path must not be null here. Deserialize reads the same order: path, then flag.
		this.Path.Serialize(writer);
		writer.Write(this.StartAutomatically);
	}


	public override void Deserialize(BinaryReader reader)
	{
		// Reuses the existing path object, or creates an empty one for the stream to fill.
		if (this.Path == null)
		{
			this.Path = new GalaxyPath();
		}
		this.Path.Deserialize(reader);
		this.StartAutomatically = reader.ReadBoolean();
	}


	public override string ToString()
	{
		// Relies on Path being set.
		return this.Path.ToString();
	}
}
