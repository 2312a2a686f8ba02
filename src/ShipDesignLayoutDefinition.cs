using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// The layout of a hull: its section pattern, its slots and the links between slots.
/// </summary>
public class ShipDesignLayoutDefinition : DatatableElement
{
	public ShipDesignLayoutDefinition()
	{
		this.Slots = new SlotDefinition[0];
	}

	[XmlElement("SectionPattern")]
	public SectionPatternDefinition SectionPattern { get; set; }

	[XmlElement("Slot")]
	public SlotDefinition[] Slots { get; set; }

	[XmlElement("Link")]
	public SlotLinkDefinition[] Links { get; set; }
}
