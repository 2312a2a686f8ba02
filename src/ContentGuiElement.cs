using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// GUI data of an unlockable piece of content: its lore and what it brings.
/// </summary>
public class ContentGuiElement : GuiElement
{
	[XmlElement("LoreDescription")]
	public string LoreDescription { get; set; }

	[XmlElement("ContentDescription")]
	public string ContentDescription { get; set; }
}
