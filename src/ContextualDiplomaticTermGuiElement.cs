using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a contextual diplomatic term, with the title and description of the term itself.
/// </summary>
public class ContextualDiplomaticTermGuiElement : ExtendedGuiElement
{
	[XmlElement]
	public string TermTitle { get; set; }

	[XmlElement]
	public string TermDescription { get; set; }
}
