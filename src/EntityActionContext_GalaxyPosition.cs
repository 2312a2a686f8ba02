/*
 * Context holding a galaxy position and a start flag. The store keeps the flag as a Start
 * attribute and the position as an element. The binary form is X, Y, then the flag.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.IO;

public class EntityActionContext_GalaxyPosition : EntityActionContext
{
	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_GalaxyPosition()
	{
	}


	public EntityActionContext_GalaxyPosition(GalaxyPosition destination, bool start)
	{
		this.Position = destination;
		this.Start = start;
	}


	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Start = serializer.SerializeAttribute<bool>("Start", this.Start);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Position = serializer.SerializeElement<GalaxyPosition>("Position", this.Position);
	}

	public GalaxyPosition Position { get; private set; }

	public bool Start { get; private set; }


	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Position.X);
		writer.Write(this.Position.Y);
		writer.Write(this.Start);
	}


	public override void Deserialize(BinaryReader reader)
	{
		// C# evaluates arguments left to right, so the first float read becomes X and the second
		// becomes Y. This matches the order Serialize writes them.
		this.Position = new GalaxyPosition(reader.ReadSingle(), reader.ReadSingle());
		this.Start = reader.ReadBoolean();
	}
}
