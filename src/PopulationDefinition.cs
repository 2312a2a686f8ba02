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
		if (this.AffinityMapping != null && !StaticString.IsNullOrEmpty(this.AffinityMapping.Name))
		{
			return PopulationDefinition.ExtractAffinityMapping(this.AffinityMapping.Name.ToString());
		}
		return this.Name;
	}

	// The desires a population of the given simulation class may pick from.
	public IEnumerable<PopulationAspirationDefinition> GetPopulationDesiresForClass(StaticString simulationClass)
	{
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
