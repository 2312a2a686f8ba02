using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a technology on the research wheel: its position, and whether it belongs to the
/// juggernaut technologies.
/// </summary>
public class TechnologyGuiElement2 : GuiElement
{
	[XmlAttribute("X")]
	public float X { get; set; }

	[XmlAttribute("Y")]
	public float Y { get; set; }

	[DefaultValue(false)]
	[XmlAttribute("IsJuggernautTechnology")]
	public bool IsJuggernautTechnology { get; set; }
}
