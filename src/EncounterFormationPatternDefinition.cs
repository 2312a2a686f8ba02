using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// A group of formation slots, and the pattern spawned after it once its slots are full.
/// </summary>
public class EncounterFormationPatternDefinition
{
	public EncounterFormationPatternDefinition()
	{
		this.Slots = new EncounterFormationSlotDefinition[0];
	}

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return ((object)this.Name != null) ? this.Name.ToString() : null;
		}

		set
		{
			this.Name = (value != null) ? new StaticString(value) : null;
		}
	}

	[XmlElement("NextPattern")]
	public EncounterFormationPatternSpawnDefinition NextPattern { get; set; }

	[XmlElement("Slot")]
	public EncounterFormationSlotDefinition[] Slots { get; set; }
}
