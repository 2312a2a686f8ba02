using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

/// <summary>
/// A ready-made ship design from the data files (hero ships, pirate fleets...), built on a hull.
/// </summary>
public class ShipDesignDefinition : DatatableElement
{
	private HullDefinition hullDefinition;

	[XmlElement("HullReference")]
	public XmlNamedReference HullReference { get; set; }

	/// <summary>
	/// Ships of this design are not inspected before being shown.
	/// </summary>
	[DefaultValue(false)]
	[XmlAttribute("InspectionBypass")]
	public bool InspectionBypass { get; set; }

	/// <summary>
	/// Null when the design names no hull or the hull is not in the database.
	/// </summary>
	public HullDefinition GetHullDefinition()
	{
		if (this.hullDefinition == null && this.HullReference != null && !StaticString.IsNullOrEmpty(this.HullReference.Name))
		{
			IDatabase<HullDefinition> database = Databases.GetDatabase<HullDefinition>(false);
			if (database != null)
			{
				database.TryGetValue(this.HullReference.Name, out this.hullDefinition);
			}
		}

		return this.hullDefinition;
	}
}
