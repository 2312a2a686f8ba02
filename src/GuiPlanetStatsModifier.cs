using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Display data, looked up by planet tag, that adjusts what a planet's scan view shows: each stat's drawn
/// value is added to the figure of its name.
/// </summary>
public class GuiPlanetStatsModifier : DatatableElement
{
	[XmlElement(ElementName = "Stat", Type = typeof(GuiPlanetTypeBaseStats.Stat))]
	public GuiPlanetTypeBaseStats.Stat[] Stats { get; set; }
}
