using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// The look of an empire action, with the message to confirm before it is taken (none when empty).
/// </summary>
public class EmpireActionGuiElement : EntityActionGuiElement
{
	[XmlElement("ConfirmationMessage")]
	public string ConfirmationMessage { get; set; }
}
