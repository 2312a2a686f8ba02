using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a curiosity type, with the description of its rewards.
/// </summary>
public class CuriosityTypeGuiElement : ExtendedGuiElement
{
	[XmlElement]
	public string RewardsDescription { get; set; }
}
