using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable description of a resource: its kind and where it is stocked (the locations and the
/// properties that hold it).
/// </summary>
public class ResourceDefinition : DatatableElement
{
	public enum Type
	{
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
}
