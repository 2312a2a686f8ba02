/*
 * Data table record for a fleet mission type, read from XML attributes. XmlSerializer leaves out
 * any value equal to its DefaultValue when it writes.
 */
using System.ComponentModel;
using System.Xml.Serialization;

public class FleetMissionDefinition : DatatableElement
{
	[XmlAttribute]
	public string BehaviorTree
	{
		get;
		set;
	}

	[XmlAttribute]
	public string ActionLevel
	{
		get;
		set;
	}

	[DefaultValue(0f)]
	[XmlAttribute]
	public float RoamDistance
	{
		get;
		set;
	}

	[DefaultValue(0)]
	[XmlAttribute]
	public int MinimumInvasionTurn
	{
		get;
		set;
	}

	[XmlAttribute]
	[DefaultValue(false)]
	public bool CanRoamOutsideConstellation
	{
		get;
		set;
	}
}
