/*
 * A droppable holding one int, read and written as the XML attribute Value. Two are equal only
 * when both are DroppableInteger with the same Value. The binary form is the four-byte int alone,
 * so Serialize and Deserialize must stay in step.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor.Serialization;

public class DroppableInteger : Droppable
{
	[XmlAttribute("Value")]
	public int Value { get; set; }

	public override bool Equals(IDroppable other)
	{
		DroppableInteger droppable = other as DroppableInteger;
		return droppable != null && droppable.Value == this.Value;
	}

	public override string ToGuiString()
	{
		return this.Value.ToString();
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Value);
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.Value = reader.ReadInt32();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Value = serializer.SerializeAttribute<int>("Value", this.Value);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
