/*
 * A droppable holding free text in the XML attribute Value. A null Value shows as an empty string
 * and is written as one, so after a binary round trip it reads back as "" rather than null.
 * Equality is plain string equality on Value.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor.Serialization;

public class DroppableString : Droppable
{
	[XmlAttribute("Value")]
	public string Value { get; set; }

	public override bool Equals(IDroppable other)
	{
		DroppableString droppable = other as DroppableString;
		return droppable != null && droppable.Value == this.Value;
	}

	public override string ToGuiString()
	{
		return this.Value ?? string.Empty;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Value ?? string.Empty);
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.Value = reader.ReadString();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Value = serializer.SerializeAttribute<string>("Value", this.Value);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
