using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

/// <summary>
/// Datatable description of a hero: its class, affinity, politics and ship design.
/// </summary>
public class HeroDefinition : DatatableElement
{
	[XmlElement("ClassReference")]
	public XmlNamedReference ClassReference { get; set; }

	[XmlElement("AffinityReference")]
	public XmlNamedReference AffinityReference { get; set; }

	[XmlElement("PoliticsReference")]
	public XmlNamedReference PoliticsReference { get; set; }

	// The name of the hero's politics (empty when none is given).
	[XmlIgnore]
	public StaticString Politics
	{
		get
		{
			return (this.PoliticsReference != null) ? this.PoliticsReference.Name : StaticString.Empty;
		}
	}

	[XmlElement("ShipDesignReference")]
	public XmlNamedReference ShipDesignReference { get; set; }

	// A hidden hero's name is kept out of descriptions.
	[XmlAttribute("Hidden")]
	public bool Hidden { get; set; }

	/// <summary>
	/// The skill trees the hero can learn from: those of the database.
	/// </summary>
	public HeroSkillTreeDefinition[] GetSkillTrees()
	{
		IDatabase<HeroSkillTreeDefinition> database = Databases.GetDatabase<HeroSkillTreeDefinition>(false);
		return (database != null) ? database.GetValues() : new HeroSkillTreeDefinition[0];
	}

	/// <summary>
	/// The skill levels of the hero's skill trees that belong to the mastery.
	/// </summary>
	public int GetMaximumMasteryLevel(StaticString className)
	{
		int level = 0;
		HeroSkillTreeDefinition[] skillTrees = this.GetSkillTrees();
		for (int i = 0; i < skillTrees.Length; i++)
		{
			for (int j = 0; skillTrees[i].Stages != null && j < skillTrees[i].Stages.Length; j++)
			{
				HeroSkillTreeDefinition.SkillReference[] skills = skillTrees[i].Stages[j].Skills;
				for (int k = 0; skills != null && k < skills.Length; k++)
				{
					HeroSkillDefinition skillDefinition = skills[k].GetSkillDefinitionForHero(null);
					for (int l = 0; skillDefinition != null && skillDefinition.SkillLevels != null && l < skillDefinition.SkillLevels.Length; l++)
					{
						level += HeroDefinition.CountMastery(skillDefinition.SkillLevels[l], className);
					}
				}
			}
		}
		return level;
	}

	public static int CountMastery(HeroSkillDefinition.HeroSkillLevelDefinition levelDefinition, StaticString masteryName)
	{
		int count = 0;
		for (int i = 0; levelDefinition.MasteryLevels != null && i < levelDefinition.MasteryLevels.Length; i++)
		{
			if (levelDefinition.MasteryLevels[i].MasteryName == masteryName)
			{
				count++;
			}
		}
		return count;
	}
}
