/*
 * Holds a market subcategory read from XML: a section name attribute kept as a StaticString, and
 * descriptor references that are turned into simulation descriptors when Descriptors is read.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Subcategory data from XML: the market section it is shown in and its descriptors.
/// </summary>
public class TradableSubCategoryDefinition : DatatableElement
{
	private SimulationDescriptor[] descriptors;

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// The backing array is passed by ref, so the reference helper can assign it; only the
			// references come from the XML.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

	[XmlAttribute("SectionName")]
	public string XmlSerializableSectionName
	{
		get
		{
			return (this.SectionName == null) ? null : this.SectionName.ToString();
		}

		set
		{
			// Null maps to null in both directions, so a missing attribute leaves SectionName null
			// rather than empty.
			this.SectionName = (value == null) ? null : new StaticString(value);
		}
	}

	[XmlIgnore]
	public StaticString SectionName { get; private set; }
}
