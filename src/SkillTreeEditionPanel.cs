/// <summary>
/// The panel where the skill trees of a hero are edited; it tells the skill items their current and next levels.
/// </summary>
public class SkillTreeEditionPanel : GuiPanel
{
	public GuiHero GuiHero { get; private set; }

	public void Bind(GuiHero guiHero)
	{
		this.GuiHero = guiHero;
	}

	public void Unbind()
	{
		this.GuiHero = null;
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
}
