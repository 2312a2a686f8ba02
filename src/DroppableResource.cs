/*
 * A droppable giving Quantity of the resource ResourceName; the name is kept as a StaticString and
 * mirrored as a string XML attribute. CanBePicked ignores both the empire and the extra
 * parameters. An unconstrained resource can always be picked, while a constrained one needs the
 * ResourceDefinition database to be loaded and to contain the name. Equality compares name and
 * quantity. The binary form is the name string followed by the four-byte quantity.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A quantity of a resource. When constrained, it is only picked for a resource in the database.
/// </summary>
public class DroppableResource : Droppable, IDroppableWithConstraint
{
	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	[XmlAttribute("Quantity")]
	public int Quantity { get; set; }

	[XmlAttribute("Constrained")]
	public bool Constrained { get; set; }

	[XmlIgnore]
	public string LocalizedResourceName
	{
		get
		{
			return Gui.GetLocalizedTitle(this.ResourceName, false);
		}
	}

	public bool CanBePicked(Empire empire, params object[] parameters)
	{
		if (!this.Constrained)
		{
			return true;
		}
		IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
		// If the database is not loaded yet, a constrained resource cannot be picked.
		return database != null && database.ContainsKey(this.ResourceName);
	}

	public override bool Equals(IDroppable other)
	{
		DroppableResource droppable = other as DroppableResource;
		return droppable != null && droppable.ResourceName == this.ResourceName && droppable.Quantity == this.Quantity;
	}

	public override string ToGuiString()
	{
		// Example: with Quantity 50 the text is "50 " followed by the resource's symbol string.
		return string.Format("{0} {1}", this.Quantity, Gui.GetSymbolString(this.ResourceName, true, false));
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.ResourceName.ToString());
		writer.Write(this.Quantity);
	}

	public override void Deserialize(BinaryReader reader)
	{
		// Reads in the order Serialize writes, name then quantity.
		this.ResourceName = reader.ReadString();
		this.Quantity = reader.ReadInt32();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.XmlSerializableResourceName = serializer.SerializeAttribute<string>("ResourceName", this.XmlSerializableResourceName);
		this.Quantity = serializer.SerializeAttribute<int>("Quantity", this.Quantity);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
