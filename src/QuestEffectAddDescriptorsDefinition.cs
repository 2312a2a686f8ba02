/*
 * A quest effect definition whose simulation descriptors are read from XML as
 * SimulationDescriptorReference elements. Descriptors passes those references, with the private
 * field by ref, to SimulationDescriptorReference to get the descriptor array.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A quest effect that adds simulation descriptors while it lasts.
/// </summary>
public class QuestEffectAddDescriptorsDefinition : QuestEffectDefinition
{
	private SimulationDescriptor[] descriptors;

	/// <summary>
	/// XmlIgnore keeps the resolved descriptors out of XML, so only the references below are read
	/// and written.
	/// </summary>
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }
}
