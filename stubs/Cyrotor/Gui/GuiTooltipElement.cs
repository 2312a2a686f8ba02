// Stand-in for the framework's tooltip data: how a GUI element or an effect shows in tooltips, as read from XML.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	public class GuiTooltipElement : DatatableElement
	{
		[XmlAttribute("Percent")]
		public bool Percent { get; set; }

		[XmlAttribute("Ignore")]
		public bool Ignore { get; set; }

		[XmlElement("EffectOverride")]
		public string EffectOverride { get; set; }

		[XmlElement("CustomTurnDuration")]
		public float CustomTurnDuration { get; set; }

		[XmlElement("TargetPropertyNameOverride")]
		public string TargetPropertyNameOverride { get; set; }
	}
}
