using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A support module whose descriptors go to the star system the ship orbits.
/// </summary>
public class SystemSupportModuleDefinition : ModuleDefinition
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
