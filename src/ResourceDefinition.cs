using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Datatable description of a resource: its kind and where it is stocked (the locations and the
/// properties that hold it).
/// </summary>
public class ResourceDefinition : DatatableElement
{
	public enum Type
	{
		Common,
		Gameplay,
		Strategic,
		Luxury,
		Development,
		LateCollect
	}

	// The properties a resource has at each of its locations.
	public enum ResourceProperty
	{
		Stock,
		Net,
		Maximum,
		Minimum,
		Accumulator,
		Count
	}

	[XmlAttribute("Type")]
	public ResourceDefinition.Type ResourceType { get; set; }

	[XmlElement("ResourceLocation")]
	public ResourceLocationDefinition[] ResourceLocationDefinitions { get; set; }

	// Descriptors a stock location of the resource gets while their prerequisites hold.
	[XmlElement("ConditionalDescriptors")]
	public ResourceDefinition.ResourceConditionalDescriptorGroup[] ConditionalDescriptorsGroups { get; set; }

	public class ResourceConditionalDescriptorGroup : IPrerequisiteProvider
	{
		[XmlElement("Prerequisite")]
		public Prerequisite[] Prerequisites { get; set; }

		[XmlElement("ConditionalDescriptor")]
		public ResourceDefinition.ResourceConditionalDescriptorDefinition[] ConditionalDescriptors { get; set; }
	}

	public class ResourceConditionalDescriptorDefinition : IPrerequisiteProvider
	{
		[XmlElement("Prerequisite")]
		public Prerequisite[] Prerequisites { get; set; }

		[XmlElement("SimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }
	}
}
