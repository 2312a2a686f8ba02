using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;

/// <summary>
/// A trading company an empire can found; its look comes from the named gui element.
/// </summary>
public class TradingCompanyDefinition : DatatableElement
{
	[XmlElement("GuiElementReference")]
	public XmlNamedReference XmlSerializableGuiElementReference { get; set; }

	/// <summary>
	/// The gui element named by the data; null when absent.
	/// </summary>
	[XmlIgnore]
	public GuiElement GuiElementReference
	{
		get
		{
			if (this.XmlSerializableGuiElementReference == null || StaticString.IsNullOrEmpty(this.XmlSerializableGuiElementReference.Name))
			{
				return null;
			}

			return Cyrotor.Unity.Gui.Gui.GetGuiElement(this.XmlSerializableGuiElementReference.Name);
		}
	}
}
