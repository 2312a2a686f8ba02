using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// A ready-made ship design from the data files (hero ships, pirate fleets...), built on a hull.
/// </summary>
public class ShipDesignDefinition : DatatableElement
{
	private HullDefinition hullDefinition;

	private SimulationDescriptor[] descriptors;

	[XmlElement("HullReference")]
	public XmlNamedReference HullReference { get; set; }

	/// <summary>
	/// Ships of this design are not inspected before being shown.
	/// </summary>
	[DefaultValue(false)]
	[XmlAttribute("InspectionBypass")]
	public bool InspectionBypass { get; set; }

	[XmlElement("RoleReference")]
	public XmlNamedReference RoleReference { get; set; }

	/// <summary>
	/// The module of each slot of the hull's layout, in slot order (an empty name leaves the slot empty).
	/// </summary>
	[XmlElement("Module")]
	public XmlNamedReference[] ModuleReferences { get; set; }

	/// <summary>
	/// An empire gets a new model of a unique design each time it unlocks it.
	/// </summary>
	[DefaultValue(false)]
	[XmlAttribute("Unique")]
	public bool Unique { get; set; }

	/// <summary>
	/// A ship of this design is built into a fleet of its own rather than into the system's hangar.
	/// </summary>
	[DefaultValue(false)]
	[XmlAttribute("BuildAsFleet")]
	public bool BuildAsFleet { get; set; }

	/// <summary>
	/// Once an empire meets all of them, its design is upgraded to the best modules it has.
	/// </summary>
	[XmlArray("UnlockPrerequisites")]
	[XmlArrayItem("PathPrerequisite", typeof(PathPrerequisite))]
	[XmlArrayItem("InterpreterPrerequisite", typeof(InterpreterPrerequisite))]
	[XmlArrayItem("TechnologyPrerequisite", typeof(TechnologyPrerequisite))]
	public Prerequisite[] UnlockPrerequisites { get; set; }

	/// <summary>
	/// The design's own descriptors, which its ships carry beside their hull's and role's.
	/// </summary>
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
		}
	}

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
