using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a quadrant of the research wheel: the angle, in degrees, at its center.
/// </summary>
public class TechnologyQuadrantGuiElement : GuiElement
{
	[XmlAttribute("CenterAngle")]
	public float CenterAngle { get; set; }
}
