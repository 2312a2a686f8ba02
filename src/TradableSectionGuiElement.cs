using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a market section; a section of resources names the resource type it lists.
/// </summary>
public class TradableSectionGuiElement : GuiElement
{
	[XmlAttribute("ResourceType")]
	public string ResourceType { get; set; }
}
