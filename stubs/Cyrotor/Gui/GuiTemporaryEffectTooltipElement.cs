// Stand-in for the framework's tooltip data: the tooltip of an effect that lasts a number of turns.
namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;

	public class GuiTemporaryEffectTooltipElement : GuiTooltipElement
	{
		[XmlElement("TemporaryEffectName")]
		public string TemporaryEffectName { get; set; }
	}
}
