/*
 * Wraps one hero's skill for the GUI, exposing its level data and the skill tree it belongs to.
 * The tree is found on first access by scanning the hero's trees, stages and skills, and is then
 * kept in a field. The current and next level definitions are read from the skill definition's
 * level array at the skill's level and the level after it. GetDescriptorSet picks one of these
 * level definitions and groups its descriptors into sets by the kind of object they act on.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiSkill : GuiWrapper, ISkillTreeNameProvider, IDescriptorEffectSetProvider, ISkillLevelProvider
{
	#region Private Fields

	/// <summary>
	/// Cache for HeroSkillTreeDefinition; while it is null, every access searches again, so a skill
	/// found in no tree is searched for on each read.
	/// </summary>
	private HeroSkillTreeDefinition privateHeroSkillTreeDefinition;

	#endregion

	#region Constructors and Finalizer

	public GuiSkill(HeroSkill heroSkill, Hero hero) : base(heroSkill.Definition.Name)
	{
		this.HeroSkill = heroSkill;
		this.Hero = hero;
	}

	#endregion

	#region Public Properties

	public HeroSkill HeroSkill
	{
		get;
		private set;
	}

	public Hero Hero
	{
		get;
		private set;
	}

	/// <summary>
	/// Runs FindFirstContainingSkillTree on first read and returns the cached tree afterwards.
	/// </summary>
	public HeroSkillTreeDefinition HeroSkillTreeDefinition
	{
		get
		{
			if (this.privateHeroSkillTreeDefinition == null)
			{
				this.privateHeroSkillTreeDefinition = this.FindFirstContainingSkillTree();
			}

			return this.privateHeroSkillTreeDefinition;
		}
	}

	/// <summary>
	/// Empty when none of the hero's skill trees contains this skill.
	/// </summary>
	public StaticString SkillTreeName
	{
		get
		{
			if (this.HeroSkillTreeDefinition != null)
			{
				return this.HeroSkillTreeDefinition.Name;
			}

			return StaticString.Empty;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "HeroSkill";
		}
	}

	public int Level
	{
		get
		{
			return this.HeroSkill.Level;
		}
	}

	/// <summary>
	/// Skills here never report pending levels.
	/// </summary>
	public bool HasPendingLevels
	{
		get
		{
			return false;
		}
	}

	public HeroSkillDefinition.HeroSkillLevelDefinition CurrentSkillLevelDefinition
	{
		get
		{
			if (this.HeroSkill.Definition.SkillLevels != null)
			{
				// Level is used directly as the array index, so level 0 reads the first entry.
				return this.HeroSkill.Definition.SkillLevels[Level];
			}

			return null;
		}
	}

	public HeroSkillDefinition.HeroSkillLevelDefinition NextSkillLevelDefinition
	{
		get
		{
			// Null at the last level: with 3 entries and Level 2, 2 + 1 < 3 is false, so no next
			// definition is returned.
			if (this.HeroSkill.Definition.SkillLevels != null && Level + 1 < this.HeroSkill.Definition.SkillLevels.Length)
			{
				return this.HeroSkill.Definition.SkillLevels[Level + 1];
			}

			return null;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Returns null for any set other than the current or next level, and also when that level
	/// definition is null. Otherwise it returns a list that can be empty. Sets are added in a fixed
	/// order (hero, senate, ship, system), and a descriptor array that is null or empty adds no
	/// set.
	/// </summary>
	public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
	{
		HeroSkillDefinition.HeroSkillLevelDefinition levelDefinition = null;

		switch (demandedSet)
		{
			case PanelFeatureEffectsSets.EffectSet.SkillCurrentLevel:
			{
				levelDefinition = this.CurrentSkillLevelDefinition;
				break;
			}

			case PanelFeatureEffectsSets.EffectSet.SkillNextLevel:
			{
				levelDefinition = this.NextSkillLevelDefinition;
				break;
			}

			default:
			{
				Gui.LogWarning("GuiSkill '{0}' could not provide descriptor set '{1}'.", Name, demandedSet);
				return null;
			}
		}

		if (levelDefinition == null)
		{
			return null;
		}

		List<DescriptorEffectSet> descriptorEffectSets = new List<DescriptorEffectSet>();

		if (levelDefinition.HeroDescriptors != null && levelDefinition.HeroDescriptors.Length > 0)
		{
			descriptorEffectSets.Add(new DescriptorEffectSet("%OnHero", "ClassHero", levelDefinition.HeroDescriptors));
		}

		if (levelDefinition.SenateDescriptors != null && levelDefinition.SenateDescriptors.Length > 0)
		{
			descriptorEffectSets.Add(new DescriptorEffectSet("%OnSenate", "ClassCharacterSenator", levelDefinition.SenateDescriptors));
		}

		if (levelDefinition.ShipDescriptors != null && levelDefinition.ShipDescriptors.Length > 0)
		{
			descriptorEffectSets.Add(new DescriptorEffectSet("%OnShip", "ClassShip", levelDefinition.ShipDescriptors));
		}

		if (levelDefinition.SystemDescriptors != null && levelDefinition.SystemDescriptors.Length > 0)
		{
			descriptorEffectSets.Add(new DescriptorEffectSet("%OnSystem", "ClassColonizedStarSystem", levelDefinition.SystemDescriptors));
		}

		return descriptorEffectSets;
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Walks trees, then stages, then skills in array order and returns the first tree whose entry
	/// matches; null trees, stages or skill arrays are skipped, and null is returned when nothing
	/// matches.
	/// </summary>
	private HeroSkillTreeDefinition FindFirstContainingSkillTree()
	{
		if (this.Hero.SkillTrees != null)
		{
			for (int treeIndex = 0; treeIndex < this.Hero.SkillTrees.Length; treeIndex++)
			{
				if (this.Hero.SkillTrees[treeIndex].Stages != null)
				{
					for (int stageIndex = 0; stageIndex < this.Hero.SkillTrees[treeIndex].Stages.Length; stageIndex++)
					{
						if (this.Hero.SkillTrees[treeIndex].Stages[stageIndex].Skills != null)
						{
							for (int skillIndex = 0; skillIndex < this.Hero.SkillTrees[treeIndex].Stages[stageIndex].Skills.Length; skillIndex++)
							{
								// Each tree entry is first resolved to its definition for this
								// hero, and the match is made by definition name, not by
								// reference.
								if (this.Hero.SkillTrees[treeIndex].Stages[stageIndex].Skills[skillIndex].GetSkillDefinitionForHero(this.Hero).Name == this.HeroSkill.Definition.Name)
								{
									return this.Hero.SkillTrees[treeIndex];
								}
							}
						}
					}
				}
			}
		}

		return null;
	}

	#endregion
}
