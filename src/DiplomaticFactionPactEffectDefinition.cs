/*
 * XML datatable entry for a faction pact effect: simulation descriptors to put on the target,
 * resolved lazily from references, and a population affinity name.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class DiplomaticFactionPactEffectDefinition : DatatableElement
{
	private Cyrotor.Unity.Simulation.SimulationDescriptor[] descriptorsOnTarget;

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferencesOnTarget { get; protected set; }

	[XmlIgnore]
	public SimulationDescriptor[] DescriptorsOnTarget
	{
		get
		{
			// Once the cache is non-null it is returned directly; otherwise the helper resolves
			// the references and fills the cache through the ref argument.
			return descriptorsOnTarget ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferencesOnTarget, ref descriptorsOnTarget);
		}
	}

	[XmlIgnore]
	public StaticString PopulationAffinity { get; private set; }

	/// <summary>
	/// String bridge so the XML serializer can read and write PopulationAffinity, which is a
	/// StaticString.
	/// </summary>
	[XmlAttribute(AttributeName = "PopulationAffinity", Type = typeof(string))]
	public string XmlSerializableSimulationPopulationAffinity
	{
		get { return PopulationAffinity; }
		set { PopulationAffinity = value; }
	}
}
