using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a government: how its leader is named, and whether it may be changed.
/// </summary>
public class GovernmentGuiElement : ExtendedGuiElement
{
	[XmlElement]
	public string LeaderFormat { get; set; }

	[XmlAttribute]
	public bool AllowChangement { get; set; }
}
