/*
 * Describes a hero skill read from XML: a tag string split on commas and spaces, and a list of
 * levels. Each level holds descriptor references for four targets (hero, ship, system and senate)
 * plus mastery entries. A level turns its references into descriptors only when a target's
 * property is read. It does so by passing that target's own private field by reference to
 * SimulationDescriptorReference. GetDescriptors walks the four targets in a fixed order and yields
 * their descriptors one by one.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A hero skill and its levels; each level gives descriptors to the hero, and to the ship, system
/// or senate the hero serves, and may name the masteries it belongs to.
/// </summary>
public class HeroSkillDefinition : DatatableElement
{
	public static readonly StaticString TagColonizedStarSystem = new StaticString("ColonizedStarSystem");

	private Tags tags;

	public HeroSkillDefinition()
	{
		// A new definition starts with an empty array of levels rather than null.
		this.SkillLevels = new HeroSkillDefinition.HeroSkillLevelDefinition[0];
	}

	[XmlAttribute("Tags")]
	public string XmlSerializableTags { get; set; }

	[XmlIgnore]
	public Tags Tags
	{
		get
		{
			// The tags are built from XmlSerializableTags on the first read and kept afterwards,
			// so changing XmlSerializableTags later leaves them as they were. E.g. "A, B" splits
			// on the comma and the space into A and B, with the empty piece between them dropped.
			if (this.tags == null)
			{
				this.tags = string.IsNullOrEmpty(this.XmlSerializableTags) ? new Tags() : new Tags(this.XmlSerializableTags.Split(new char[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries));
			}
			return this.tags;
		}
	}

	[XmlElement("SkillLevel")]
	public HeroSkillDefinition.HeroSkillLevelDefinition[] SkillLevels { get; set; }

	public class HeroSkillLevelDefinition : IDescriptorEffectProvider
	{
		/// <summary>
		/// Each field belongs to one target and goes by reference to the matching property's
		/// descriptor lookup.
		/// </summary>
		private SimulationDescriptor[] heroDescriptors;
		private SimulationDescriptor[] shipDescriptors;
		private SimulationDescriptor[] systemDescriptors;
		private SimulationDescriptor[] senateDescriptors;

		[XmlElement("HeroDescriptorReference")]
		public SimulationDescriptorReference[] HeroDescriptorReferences { get; set; }

		[XmlElement("ShipDescriptorReference")]
		public SimulationDescriptorReference[] ShipDescriptorReferences { get; set; }

		[XmlElement("SystemDescriptorReference")]
		public SimulationDescriptorReference[] SystemDescriptorReferences { get; set; }

		[XmlElement("SenateDescriptorReference")]
		public SimulationDescriptorReference[] SenateDescriptorReferences { get; set; }

		[XmlElement("MasteryLevel")]
		public HeroSkillDefinition.MasteryLevelDefinition[] MasteryLevels { get; set; }

		[XmlIgnore]
		public SimulationDescriptor[] HeroDescriptors
		{
			get
			{
				return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.HeroDescriptorReferences, ref this.heroDescriptors);
			}
		}

		[XmlIgnore]
		public SimulationDescriptor[] ShipDescriptors
		{
			get
			{
				return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.ShipDescriptorReferences, ref this.shipDescriptors);
			}
		}

		[XmlIgnore]
		public SimulationDescriptor[] SystemDescriptors
		{
			get
			{
				return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SystemDescriptorReferences, ref this.systemDescriptors);
			}
		}

		[XmlIgnore]
		public SimulationDescriptor[] SenateDescriptors
		{
			get
			{
				return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SenateDescriptorReferences, ref this.senateDescriptors);
			}
		}

		[XmlIgnore]
		public StaticString DefaultClass
		{
			get
			{
				// The same class is given for every level, whatever target its descriptors are
				// for.
				return "ClassHero";
			}
		}

		/// <summary>
		/// The descriptors of the level on every target: hero, ship, system and senate.
		/// </summary>
		public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
		{
			// This is an iterator, so it runs only when the result is enumerated. It reads each
			// property once per pass, in the order hero, ship, system, senate, and skips any set
			// that is null.
			SimulationDescriptor[][] sets = new SimulationDescriptor[][] { this.HeroDescriptors, this.ShipDescriptors, this.SystemDescriptors, this.SenateDescriptors };
			for (int i = 0; i < sets.Length; i++)
			{
				if (sets[i] == null)
				{
					continue;
				}
				for (int j = 0; j < sets[i].Length; j++)
				{
					yield return sets[i][j];
				}
			}
		}
	}

	public class MasteryLevelDefinition
	{
		/// <summary>
		/// HeroDefinition.CountMastery compares this against a mastery name. Each matching entry
		/// counts once, so a name repeated on one level counts twice.
		/// </summary>
		[XmlAttribute("Name")]
		public string MasteryName { get; set; }
	}
}
