using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A political trait of an empire population: the descriptor it adds.
/// </summary>
public class PopulationPoliticalTraitDefinition : DatatableElement
{
	[XmlElement("Descriptor")]
	public SimulationDescriptor Descriptor { get; set; }
}
