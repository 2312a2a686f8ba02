using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

/// <summary>
/// A tree of hero skills, in stages; each stage names the skills it offers.
/// </summary>
public class HeroSkillTreeDefinition : DatatableElement
{
	[XmlElement("Stage")]
	public HeroSkillTreeDefinition.StageDefinition[] Stages { get; set; }

	/// <summary>
	/// The levels the hero has in the tree's skills (one per unlocked level).
	/// </summary>
	public int GetHeroLevelInTree(Hero hero)
	{
		int level = 0;
		this.ForEachSkill(hero, delegate(HeroSkillDefinition skillDefinition)
		{
			level += hero.GetSkillLevel(skillDefinition) + 1;
		});
		return level;
	}

	/// <summary>
	/// The number of levels of all the tree's skills.
	/// </summary>
	public int GetMaximumLevel()
	{
		int level = 0;
		this.ForEachSkill(null, delegate(HeroSkillDefinition skillDefinition)
		{
			level += (skillDefinition.SkillLevels != null) ? skillDefinition.SkillLevels.Length : 0;
		});
		return level;
	}

	private void ForEachSkill(Hero hero, System.Action<HeroSkillDefinition> action)
	{
		if (this.Stages == null)
		{
			return;
		}
		for (int i = 0; i < this.Stages.Length; i++)
		{
			if (this.Stages[i].Skills == null)
			{
				continue;
			}
			for (int j = 0; j < this.Stages[i].Skills.Length; j++)
			{
				HeroSkillDefinition skillDefinition = this.Stages[i].Skills[j].GetSkillDefinitionForHero(hero);
				if (skillDefinition != null)
				{
					action(skillDefinition);
				}
			}
		}
	}

	public class StageDefinition
	{
		[XmlElement("Skill")]
		public HeroSkillTreeDefinition.SkillReference[] Skills { get; set; }
	}

	public class SkillReference : XmlNamedReference
	{
		private HeroSkillDefinition skillDefinition;

		/// <summary>
		/// The skill definition named by the reference (the same for every hero).
		/// </summary>
		public HeroSkillDefinition GetSkillDefinitionForHero(Hero hero)
		{
			return XmlNamedReference.GetInstanceFromXmlReference<HeroSkillDefinition>(this, ref this.skillDefinition);
		}
	}
}
