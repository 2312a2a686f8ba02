using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A mothership module whose descriptors go to the system the mothership is attached to.
/// </summary>
public class MothershipModuleDefinition : ModuleDefinition
{
	private SimulationDescriptor[] systemDescriptors;

	[XmlElement("SystemDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSystemDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] SystemDescriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSystemDescriptorReferences, ref this.systemDescriptors) ?? new SimulationDescriptor[0];
		}
	}
}
