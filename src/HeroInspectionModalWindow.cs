/// <summary>
/// Modal window inspecting one hero, on its overview or its skill tree.
/// </summary>
public class HeroInspectionModalWindow : GuiModalWindow
{
	public enum HeroHubMode
	{
		Overview,
		SkillTree
	}

	public SkillTreeEditionPanel SkillTreeEditionPanel;

	public Hero Hero { get; private set; }

	public HeroHubMode CurrentHubMode { get; private set; }

	public void Bind(Hero hero)
	{
		this.Hero = hero;
		this.CurrentHubMode = HeroHubMode.Overview;
		this.SkillTreeEditionPanel.Bind(new GuiHero(hero));
	}

	public void SwitchHubMode(HeroHubMode hubMode, bool instant)
	{
		this.CurrentHubMode = hubMode;
		if (hubMode == HeroHubMode.SkillTree)
		{
			this.SkillTreeEditionPanel.Show(instant);
		}
		else
		{
			this.SkillTreeEditionPanel.Hide(instant);
		}
	}
}
