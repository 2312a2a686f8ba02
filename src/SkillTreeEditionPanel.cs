using System.Collections.Generic;

/// <summary>
/// The panel where the skill trees of a hero are edited; it tells the skill items their current and next levels.
/// </summary>
public class SkillTreeEditionPanel : GuiPanel
{
	public GuiHero GuiHero { get; private set; }

	/// <summary>
	/// The skill items of the hero's skill trees.
	/// </summary>
	public List<GuiHeroSkill> GuiHeroSkills { get; private set; }

	public void Bind(GuiHero guiHero)
	{
		this.GuiHero = guiHero;
		this.GuiHeroSkills = new List<GuiHeroSkill>();
		HeroSkillTreeDefinition[] skillTrees = guiHero.GetSkillTrees();
		for (int i = 0; i < skillTrees.Length; i++)
		{
			for (int j = 0; skillTrees[i].Stages != null && j < skillTrees[i].Stages.Length; j++)
			{
				HeroSkillTreeDefinition.SkillReference[] skills = skillTrees[i].Stages[j].Skills;
				for (int k = 0; skills != null && k < skills.Length; k++)
				{
					HeroSkillDefinition skillDefinition = skills[k].GetSkillDefinitionForHero(guiHero.Hero);
					if (skillDefinition != null)
					{
						this.GuiHeroSkills.Add(new GuiHeroSkill(skillDefinition, skillTrees[i].Name, this));
					}
				}
			}
		}
	}

	public void Unbind()
	{
		this.GuiHero = null;
		this.GuiHeroSkills = null;
	}

	/// <summary>
	/// The skill's level index for the hero (-1 when not unlocked).
	/// </summary>
	public int GetTotalSkillLevel(HeroSkillDefinition heroSkillDefinition)
	{
		return (this.GuiHero != null) ? this.GuiHero.GetHeroSkillLevel(heroSkillDefinition) : -1;
	}

	public HeroSkillDefinition.HeroSkillLevelDefinition GetCurrentSkillLevelFromDefinition(HeroSkillDefinition heroSkillDefinition)
	{
		int level = this.GetTotalSkillLevel(heroSkillDefinition);
		if (level < 0 || heroSkillDefinition.SkillLevels == null || level >= heroSkillDefinition.SkillLevels.Length)
		{
			return null;
		}
		return heroSkillDefinition.SkillLevels[level];
	}

	public HeroSkillDefinition.HeroSkillLevelDefinition GetNextSkillLevelFromDefinition(HeroSkillDefinition heroSkillDefinition)
	{
		int level = this.GetTotalSkillLevel(heroSkillDefinition);
		if (heroSkillDefinition.SkillLevels == null || level + 1 >= heroSkillDefinition.SkillLevels.Length)
		{
			return null;
		}
		return heroSkillDefinition.SkillLevels[level + 1];
	}

	// The player picks a skill item: the hero spends a skill point on its next level.
	private void OnSkillCb(GuiHeroSkill guiHeroSkill)
	{
		if (this.GuiHero == null || this.GuiHero.Hero == null || this.GetNextSkillLevelFromDefinition(guiHeroSkill.HeroSkillDefinition) == null)
		{
			return;
		}
		OrderUnlockHeroSkill order = new OrderUnlockHeroSkill(Gui.PlayerEmpire.Index, this.GuiHero.Hero, guiHeroSkill.HeroSkillDefinition, this.GetTotalSkillLevel(guiHeroSkill.HeroSkillDefinition) + 1);
		Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
	}
}
