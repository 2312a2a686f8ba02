using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// One property of a GuiResourcePropertySet; an inverted one shows its modifiers with the opposite
/// sign.
/// </summary>
public class GuiResourcePropertySetItem
{
	public GuiResourcePropertySetItem()
	{
	}

	public GuiResourcePropertySetItem(StaticString name)
	{
		this.Name = name;
	}

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.Name;
		}

		set
		{
			this.Name = value;
		}
	}

	[XmlAttribute]
	public bool Inverted { get; set; }
}
