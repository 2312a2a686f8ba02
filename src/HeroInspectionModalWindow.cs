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

	public Hero Hero { get; private set; }

	public HeroHubMode CurrentHubMode { get; private set; }

	public void Bind(Hero hero)
	{
		this.Hero = hero;
		this.CurrentHubMode = HeroHubMode.Overview;
	}

	public void SwitchHubMode(HeroHubMode hubMode, bool instant)
	{
		this.CurrentHubMode = hubMode;
	}
}
