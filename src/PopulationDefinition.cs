/*
 * Describes a population affinity loaded from XML, resolving trait references into PopulationTrait
 * instances on demand and caching them until the references change. Clone and CreateSuperClone
 * derive non-standard definitions from a loaded one, and RemoveMissingTraitsAndFixOrder prunes
 * trait references the database doesn't know. Helpers map an affinity mapping reference to an
 * affinity name and list the desires open to a simulation class.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

/// <summary>
/// Datatable description of a population affinity: its politics, traits, luxuries and flags.
/// </summary>
public class PopulationDefinition : DatatableElement
{
	public const string PopulationModifiersTraitSuperPopulation = "PopulationModifiersTraitSuperPopulation";

	public const string PopulationCollectionBonusTraitSuperPopulation = "PopulationCollectionBonusTraitSuperPopulation";

	/// <summary>
	/// Stripped from mapping names by ExtractAffinityMapping.
	/// </summary>
	private const string AffinityMappingSuffix = "Mapping";

	[XmlAttribute("IsInvincible")]
	public bool IsInvincible { get; set; }

	[XmlAttribute("IsUnmovable")]
	public bool IsUnmovable { get; set; }

	[XmlAttribute("IsSuperPopulation")]
	public bool IsSuperPopulation { get; set; }

	[XmlAttribute("SymbolString")]
	public string SymbolString { get; set; }

	[XmlElement("AffinityMapping")]
	public XmlNamedReference AffinityMapping { get; set; }

	[XmlElement("GrowthBoostLuxuryOption")]
	public StaticString[] GrowthBoostLuxuryOptions { get; set; }

	[XmlElement("DefaultPolitics")]
	public PopulationDefinition.DefaultPoliticsItem[] DefaultPolitics { get; set; }

	[XmlElement("PoliticalTrait")]
	public PopulationPoliticalTraitDefinition[] PopulationPoliticalTraitDefinitions { get; set; }

	[XmlElement("CollectionBonus")]
	public PopulationCollectionBonusTrait.Item[] CollectionBonuses { get; set; }

	private XmlNamedReference[] xmlSerializableTraits;

	private PopulationTrait[] traits;

	public PopulationDefinition()
	{
		// The arrays start empty, so they can be iterated without null checks when the XML leaves
		// those elements out.
		this.UniquePopulationId = -1;
		this.IsStandard = true;
		this.GrowthBoostLuxuryOptions = new StaticString[0];
		this.DefaultPolitics = new PopulationDefinition.DefaultPoliticsItem[0];
		this.PopulationPoliticalTraitDefinitions = new PopulationPoliticalTraitDefinition[0];
		this.CollectionBonuses = new PopulationCollectionBonusTrait.Item[0];
	}

	[XmlAttribute("UniquePopulationId")]
	public int UniquePopulationId { get; set; }

	// False for the clones the populations manager makes (custom and super populations).
	[XmlIgnore]
	public bool IsStandard { get; private set; }

	[XmlIgnore]
	public StaticString BasePopulationName { get; private set; }

	[XmlElement("Trait")]
	public XmlNamedReference[] XmlSerializableTraits
	{
		get
		{
			return this.xmlSerializableTraits;
		}

		set
		{
			this.xmlSerializableTraits = value;
			// Dropping the cache makes the next Traits read resolve the new references.
			this.traits = null;
		}
	}

	[XmlIgnore]
	public PopulationTrait[] Traits
	{
		get
		{
			// Resolves on first read and stores the result through the ref field for later reads.
			return XmlNamedReference.GetInstancesFromXmlReferences<PopulationTrait>(this.xmlSerializableTraits, ref this.traits);
		}
	}

	public PopulationDefinition Clone()
	{
		// MemberwiseClone is shallow, so the other arrays, such as DefaultPolitics and
		// CollectionBonuses, stay shared with the original.
		PopulationDefinition clone = (PopulationDefinition)this.MemberwiseClone();
		clone.IsStandard = false;
		// Only the trait references are copied, and they are set through the property so the
		// clone's trait cache is cleared too; null references become an empty array.
		clone.XmlSerializableTraits = (this.xmlSerializableTraits != null) ? (XmlNamedReference[])this.xmlSerializableTraits.Clone() : new XmlNamedReference[0];
		return clone;
	}

	// The super population of this one: named after it with the "Super" prefix.
	public PopulationDefinition CreateSuperClone()
	{
		PopulationDefinition clone = this.Clone();
		// BasePopulationName keeps the name of the definition the super clone came from.
		clone.BasePopulationName = this.Name;
		clone.Name = new StaticString("Super" + this.Name);
		clone.IsSuperPopulation = true;
		return clone;
	}

	// Drops the trait references the trait database no longer knows, keeping the others in order.
	public void RemoveMissingTraitsAndFixOrder()
	{
		if (this.xmlSerializableTraits == null)
		{
			return;
		}

		IDatabase<PopulationTrait> database = Databases.GetDatabase<PopulationTrait>(false);
		List<XmlNamedReference> references = new List<XmlNamedReference>();
		foreach (XmlNamedReference reference in this.xmlSerializableTraits)
		{
			PopulationTrait trait;
			// Without a trait database, every reference is dropped and the result is an empty
			// array.
			if (reference != null && database != null && database.TryGetValue(reference.Name, out trait))
			{
				references.Add(reference);
			}
		}

		// Setting through the property clears the trait cache.
		this.XmlSerializableTraits = references.ToArray();
	}

	// "AffinityHumansMapping" gives "AffinityHumans".
	public static StaticString ExtractAffinityMapping(string affinityMapping)
	{
		if (string.IsNullOrEmpty(affinityMapping))
		{
			return StaticString.Empty;
		}
		return new StaticString(affinityMapping.Replace(PopulationDefinition.AffinityMappingSuffix, string.Empty));
	}

	public StaticString GetPopulationAffinityName()
	{
		// Without a mapping reference, the definition's own name is the affinity.
		if (this.AffinityMapping != null && !StaticString.IsNullOrEmpty(this.AffinityMapping.Name))
		{
			return PopulationDefinition.ExtractAffinityMapping(this.AffinityMapping.Name.ToString());
		}
		return this.Name;
	}

	// The desires a population of the given simulation class may pick from.
	public IEnumerable<PopulationAspirationDefinition> GetPopulationDesiresForClass(StaticString simulationClass)
	{
		// The database is read lazily, on the first MoveNext, and only Desire aspirations of
		// exactly this class pass.
		IDatabase<PopulationAspirationDefinition> database = Databases.GetDatabase<PopulationAspirationDefinition>();
		if (database == null)
		{
			yield break;
		}
		foreach (PopulationAspirationDefinition aspiration in database)
		{
			if (aspiration.Type == PopulationAspirationDefinition.AspirationType.Desire && aspiration.SimulationClass == simulationClass)
			{
				yield return aspiration;
			}
		}
	}

	/// <summary>
	/// One politics a population starts with, referenced by name, with its starting trend and
	/// score.
	/// </summary>
	public class DefaultPoliticsItem
	{
		[XmlElement("PoliticsReference")]
		public XmlNamedReference PoliticsReference { get; set; }

		[XmlAttribute("BaseTrend")]
		public float BaseTrend { get; set; }

		[XmlAttribute("BaseScore")]
		public float BaseScore { get; set; }
	}
}
