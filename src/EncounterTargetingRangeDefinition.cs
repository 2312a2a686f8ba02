using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A targeting range of space battles (e.g. short, medium, long); hidden ones are not shown.
/// </summary>
public class EncounterTargetingRangeDefinition : DatatableElement
{
	[XmlAttribute("Hidden")]
	public bool Hidden { get; set; }
}
