/*
 * Context holding a single node position. The store keeps it as a Position element, and binary
 * uses NodePosition's own static helpers.
 */
using System.IO;

public class EntityActionContext_NodePosition : EntityActionContext
{
	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_NodePosition()
	{
	}


	public EntityActionContext_NodePosition(NodePosition position)
	{
		this.Position = position;
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		this.Position = serializer.SerializeElement<NodePosition>("Position", this.Position);
	}

	public NodePosition Position { get; private set; }


	public override void Serialize(BinaryWriter writer)
	{
		// This is the only binary content, so Deserialize reads back just one NodePosition.
		NodePosition.Serialize(writer, this.Position);
	}


	public override void Deserialize(BinaryReader reader)
	{
		this.Position = NodePosition.Deserialize(reader);
	}


	public override string ToString()
	{
		// The prefix comes from object.ToString, which gives the type name, because no ancestor
		// overrides ToString.
		return string.Format("{0}, NodePosition: {1}", base.ToString(), this.Position);
	}
}
