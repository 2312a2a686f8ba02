using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

/// <summary>
/// A population's link to one politics, read from the population's XML definition.
/// </summary>
public class PopulationPoliticsDefinition
{
	[XmlElement("PoliticsReference")]
	public XmlNamedReference PoliticsReference { get; set; }
}
