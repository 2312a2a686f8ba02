using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// GUI data grouping the simulation properties whose modifiers a property's tooltip lists.
/// </summary>
public class GuiResourcePropertySet : DatatableElement
{
	[XmlElement("Property")]
	public GuiResourcePropertySetItem[] Properties { get; set; }
}
