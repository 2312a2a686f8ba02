/// <summary>
/// Modal window inspecting one hero, on its overview (its card, skill tree and ship design) or its skill tree.
/// </summary>
public class HeroInspectionModalWindow : GuiModalWindow
{
	public enum HeroHubMode
	{
		Overview,
		SkillTree
	}

	public SkillTreeEditionPanel SkillTreeEditionPanel;

	public HeroOverviewPanel HeroOverviewPanel;

	public Hero Hero { get; private set; }

	public HeroHubMode CurrentHubMode { get; private set; }

	public void Bind(Hero hero)
	{
		// Each bind resets the mode to Overview.
		this.Hero = hero;
		this.CurrentHubMode = HeroHubMode.Overview;
		// Both panels share this one GuiHero. The overview panel also gets a GuiShipDesign made
		// from that hero's ship design.
		GuiHero guiHero = new GuiHero(hero);
		this.SkillTreeEditionPanel.Bind(guiHero);
		this.HeroOverviewPanel.Bind(guiHero, new GuiShipDesign(guiHero.ShipDesign), false, false);
	}

	public void SwitchHubMode(HeroHubMode hubMode, bool instant)
	{
		this.CurrentHubMode = hubMode;
		if (hubMode == HeroHubMode.SkillTree)
		{
			this.HeroOverviewPanel.Hide(instant);
			this.SkillTreeEditionPanel.Show(instant);
		}
		else
		{
			this.SkillTreeEditionPanel.Hide(instant);
			this.HeroOverviewPanel.Show(instant);
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Applies the stored mode instantly, so the window opens on the panel of the current mode.
		this.SwitchHubMode(this.CurrentHubMode, true);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Only the overview panel is unbound here. The skill tree panel keeps its GuiHero until
		// the next Bind replaces it.
		this.HeroOverviewPanel.Hide(true);
		this.HeroOverviewPanel.Unbind();
	}
}
