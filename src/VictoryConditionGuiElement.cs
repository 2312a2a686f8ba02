using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a victory condition: the localization keys of its progress line, for an empire
/// alone and for an alliance.
/// </summary>
public class VictoryConditionGuiElement : GuiElement
{
	[XmlElement("ProgressString")]
	public string ProgressString { get; set; }

	[XmlElement("AllianceProgressString")]
	public string AllianceProgressString { get; set; }
}
