using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// How a flotilla's ships are placed: named patterns of slots, the one to start with, and the
/// patterns that replace a slot when a ship of another size has to take it.
/// </summary>
public class EncounterFormationDefinition : DatatableElement
{
	public EncounterFormationDefinition()
	{
		this.Patterns = new EncounterFormationPatternDefinition[0];
	}

	[XmlIgnore]
	public StaticString DefaultPatternName { get; set; }

	[XmlAttribute("DefaultPattern")]
	public string XmlSerializableDefaultPatternName
	{
		get
		{
			return ((object)this.DefaultPatternName != null) ? this.DefaultPatternName.ToString() : null;
		}

		set
		{
			this.DefaultPatternName = (value != null) ? new StaticString(value) : null;
		}
	}

	[XmlElement("Pattern")]
	public EncounterFormationPatternDefinition[] Patterns { get; set; }

	public EncounterFormationPatternDefinition GetPatternDefinitionByName(StaticString patternName)
	{
		if ((object)patternName == null || this.Patterns == null)
		{
			return null;
		}

		for (int i = 0; i < this.Patterns.Length; i++)
		{
			if (this.Patterns[i].Name == patternName)
			{
				return this.Patterns[i];
			}
		}

		return null;
	}

	/// <summary>
	/// The pattern the slot names for the given ship size, or null when the slot has none.
	/// </summary>
	public EncounterFormationPatternDefinition GetSubstitutionPatternForSlotDefinition(EncounterFormationSlotDefinition slotDefinition, StaticString shipSize)
	{
		if (slotDefinition == null || slotDefinition.Substitutions == null)
		{
			return null;
		}

		for (int i = 0; i < slotDefinition.Substitutions.Length; i++)
		{
			if (slotDefinition.Substitutions[i].ShipSize == shipSize)
			{
				return this.GetPatternDefinitionByName(slotDefinition.Substitutions[i].PatternName);
			}
		}

		return null;
	}
}
