using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Which pattern comes next, how far from the previous one, and how much later its ships appear.
/// </summary>
public class EncounterFormationPatternSpawnDefinition
{
	public Vector3 Offset { get; set; }

	[XmlAttribute("OrderOfAppearanceOffset")]
	public int OrderOfAppearanceOffset { get; set; }

	[XmlIgnore]
	public StaticString PatternName { get; set; }

	[XmlAttribute("Pattern")]
	public string XmlSerializablePatternName
	{
		get
		{
			return ((object)this.PatternName != null) ? this.PatternName.ToString() : null;
		}

		set
		{
			this.PatternName = (value != null) ? new StaticString(value) : null;
		}
	}
}
