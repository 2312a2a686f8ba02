using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// The data of a diplomatic term that hands an amount of a resource from one empire to the other.
/// </summary>
public class DiplomaticTermResourceExchangeDefinition : DiplomaticTermDefinition
{
	[XmlIgnore]
	public StaticString ResourceName { get; set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	[XmlAttribute]
	public float Amount { get; set; }
}
