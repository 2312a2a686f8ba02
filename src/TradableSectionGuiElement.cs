using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a market section; a section of resources names the resource type it lists.
/// </summary>
public class TradableSectionGuiElement : ExtendedGuiElement
{
	[XmlAttribute("ResourceType")]
	public string ResourceType { get; set; }
}
