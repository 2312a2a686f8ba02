using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of the research screen: its quadrants, the radii (as fractions of the wheel) between
/// which they are drawn, and the number of stages on the wheel.
/// </summary>
public class TechnologyScreenGuiElement : GuiElement
{
	[XmlElement("Quadrant")]
	public TechnologyQuadrantGuiElement[] QuadrantGuiElements { get; set; } = new TechnologyQuadrantGuiElement[0];

	[XmlAttribute("MinQuadrantRadius")]
	public float MinQuadrantRadius { get; set; }

	[XmlAttribute("MaxQuadrantRadius")]
	public float MaxQuadrantRadius { get; set; }

	[XmlAttribute("MaxTechnologyStages")]
	public int MaxTechnologyStages { get; set; }
}
