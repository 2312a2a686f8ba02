using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Slots of a layout linked together: when every one of them holds a module, the link's
/// descriptors are given to each of those modules.
/// </summary>
public class SlotLinkDefinition
{
	private SimulationDescriptor[] descriptors;

	public SlotLinkDefinition()
	{
		this.SlotsIdentificationData = new SlotLinkDefinition.SlotIdentificationData[0];
	}

	[XmlElement("Slot")]
	public SlotLinkDefinition.SlotIdentificationData[] SlotsIdentificationData { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors) ?? new SimulationDescriptor[0];
		}
	}

	/// <summary>
	/// Names a slot by its section and its position among the layout's slots.
	/// </summary>
	public class SlotIdentificationData
	{
		[XmlAttribute("SectionIndex")]
		public int SectionIndex { get; set; }

		[XmlAttribute("SlotIndex")]
		public int SlotIndex { get; set; }
	}
}
