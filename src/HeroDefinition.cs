using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

/// <summary>
/// Datatable description of a hero: its class, affinity, politics and ship design.
/// </summary>
public class HeroDefinition : DatatableElement
{
	[XmlElement("ClassReference")]
	public XmlNamedReference ClassReference { get; set; }

	[XmlElement("AffinityReference")]
	public XmlNamedReference AffinityReference { get; set; }

	[XmlElement("PoliticsReference")]
	public XmlNamedReference PoliticsReference { get; set; }

	// The name of the hero's politics (empty when none is given).
	[XmlIgnore]
	public StaticString Politics
	{
		get
		{
			return (this.PoliticsReference != null) ? this.PoliticsReference.Name : StaticString.Empty;
		}
	}

	[XmlElement("ShipDesignReference")]
	public XmlNamedReference ShipDesignReference { get; set; }

	// A hidden hero's name is kept out of descriptions.
	[XmlAttribute("Hidden")]
	public bool Hidden { get; set; }
}
