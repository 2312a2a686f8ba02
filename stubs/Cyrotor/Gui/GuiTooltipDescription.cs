// Stand-in for the framework's tooltip data: the panels a tooltip class shows, as read from the XML data files.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	public class GuiTooltipDescription : DatatableElement
	{
		[XmlAttribute("ShowAnchors")]
		public bool ShowAnchors { get; set; } = true;

		[XmlAttribute("TrailingMargin")]
		public float TrailingMargin { get; set; }

		[XmlElement("PanelFeature")]
		public GuiPanelFeatureDescription[] PanelFeaturesDescriptions { get; set; } = new GuiPanelFeatureDescription[0];
	}
}
