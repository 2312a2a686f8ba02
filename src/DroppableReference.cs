/*
 * Holds the referenced element's name as a StaticString hidden from XML. XmlSerializableName
 * mirrors it as the string attribute Name, converting in both directions. Equality needs the same
 * concrete type as well as the same name, so a hero and a law both named "X" differ. The binary
 * form is a single length-prefixed string.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// A droppable naming a database element (a technology, a hero, another droplist...).
/// </summary>
public abstract class DroppableReference : Droppable
{
	[XmlIgnore]
	public StaticString Name { get; protected set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlIgnore]
	public virtual string LocalizedReferenceName
	{
		get
		{
			return Gui.GetLocalizedTitle(this.Name, false);
		}
	}

	public override void PostDeserialization(StaticString parent)
	{
		base.PostDeserialization(parent);
		// A missing name is only logged, naming the type and the parent droplist; the droppable is
		// kept.
		if (StaticString.IsNullOrEmpty(this.Name))
		{
			Data.LogError("A {0} in {1} has no name", this.GetType(), parent);
		}
	}

	public override bool Equals(IDroppable other)
	{
		DroppableReference reference = other as DroppableReference;
		// The exact type check stops subclasses that share a name from matching each other.
		return reference != null && reference.GetType() == this.GetType() && reference.Name == this.Name;
	}

	public override string ToGuiString()
	{
		return this.LocalizedReferenceName;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Name.ToString());
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.Name = reader.ReadString();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.XmlSerializableName = serializer.SerializeAttribute<string>("Name", this.XmlSerializableName);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
