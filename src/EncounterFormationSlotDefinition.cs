/*
 * Holds one formation slot read from XML. Plain attributes map directly, while each StaticString
 * name passes through a string property that XmlSerializer reads and writes. A slot's
 * Substitutions, matched by ship size, name the pattern that goes in its place.
 */
using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

/// <summary>
/// One place in a formation pattern: its position, the ship size it takes, when its ship appears,
/// and the pattern to put there instead for each other ship size.
/// </summary>
public class EncounterFormationSlotDefinition
{
	public EncounterFormationSlotDefinition()
	{
		this.Substitutions = new EncounterFormationSlotDefinition.Substitution[0];
	}

	[XmlAttribute("ModuleOrderOfAppearanceOffset")]
	public int ModuleOrderOfAppearanceOffset { get; set; }

	[XmlAttribute("OrderOfAppearance")]
	public int OrderOfAppearance { get; set; }

	public Vector3 Position { get; set; }

	[XmlIgnore]
	public StaticString ShipSize { get; set; }

	[XmlAttribute("ShipSize")]
	public string XmlSerializableShipSize
	{
		get
		{
			// Casting to object makes this a plain reference check against null, so no equality
			// operator StaticString may define is used.
			return ((object)this.ShipSize != null) ? this.ShipSize.ToString() : null;
		}

		set
		{
			// A missing attribute leaves ShipSize null, but an empty one still makes a
			// StaticString, unlike the range names of the match definition.
			this.ShipSize = (value != null) ? new StaticString(value) : null;
		}
	}

	[XmlElement("Substitution")]
	public EncounterFormationSlotDefinition.Substitution[] Substitutions { get; set; }

	public class Substitution
	{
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

		[XmlIgnore]
		public StaticString ShipSize { get; set; }

		[XmlAttribute("ShipSize")]
		public string XmlSerializableShipSize
		{
			get
			{
				return ((object)this.ShipSize != null) ? this.ShipSize.ToString() : null;
			}

			set
			{
				this.ShipSize = (value != null) ? new StaticString(value) : null;
			}
		}
	}
}
