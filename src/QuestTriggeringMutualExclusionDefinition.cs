using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Quest sub-categories of which an empire runs only one quest at a time.
/// </summary>
public class QuestTriggeringMutualExclusionDefinition : DatatableElement
{
	[XmlElement("SubCategory")]
	public string[] SubCategories { get; set; }
}
