using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A support module whose descriptors go to the star system the ship orbits.
/// </summary>
public class SystemSupportModuleDefinition : ModuleDefinition
{
	// The type of the descriptors the module gives the system, so they can be taken off together.
	public static readonly StaticString DescriptorType = new StaticString("SystemSupportModule");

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
