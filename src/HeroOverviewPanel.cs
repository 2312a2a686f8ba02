/*
 * Combines a ship design overview, a hero card with an animated portrait and a skill tree into one
 * hero inspection panel, and forwards load, game-created and game-releasing calls to the children.
 * Bind stores the design and binds the hero card and skill tree at once. The design reaches its
 * child only in OnBeginShow and is unbound in OnBeginHide, so GuiShipDesign must be set before the
 * panel is shown.
 */
using System.Collections;
using Cyrotor.Unity.Gui;

public class HeroOverviewPanel : GuiPanel
{
	public ShipDesignOverviewPanel ShipDesignOverviewPanel;

	public HeroDetailedCard HeroInspectionCard;

	public SkillTreeBasePanel SkillTreeOverviewPanel;

	public AnimatedPortraitPresetRef PortraitPresetRef;

	public GuiShipDesign GuiShipDesign { get; set; }

	public void Bind(GuiHero guiHero, GuiShipDesign guiShipDesign, bool allowShipChanges, bool allowSkillsChanges)
	{
		GuiShipDesign = guiShipDesign;
		SkillTreeOverviewPanel.Bind(guiHero, allowSkillsChanges);
		HeroInspectionCard.Bind(guiHero, false, true);
		HeroInspectionCard.BindPortrait(PortraitPresetRef);
		// The title is reset on every Bind, so the read-only suffix never stacks. It renders as
		// "Title (read-only text)".
		ShipDesignOverviewPanel.TitleLabel.Text = Gui.Localize("%HeroInspectionShipDesignTitle");
		if (!allowShipChanges)
		{
			AgePrimitiveLabel titleLabel = ShipDesignOverviewPanel.TitleLabel;
			titleLabel.Text = titleLabel.Text + " (" + Gui.Localize(ShipDesignModalWindow.ReadOnlyLocalization) + ")";
		}
	}

	public void Unbind()
	{
		SkillTreeOverviewPanel.Unbind();
		// The portrait is released before the card itself is unbound.
		HeroInspectionCard.UnbindPortrait();
		HeroInspectionCard.Unbind();
		GuiShipDesign = null;
	}

	public override void Load()
	{
		base.Load();
		ShipDesignOverviewPanel.Load();
		SkillTreeOverviewPanel.Load();
	}

	public IEnumerator OnGameCreated()
	{
		yield return ShipDesignOverviewPanel.OnGameCreated();
	}

	public void OnGameReleasing()
	{
		ShipDesignOverviewPanel.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		ShipDesignOverviewPanel.BindShipDesign(GuiShipDesign, true);
		ShipDesignOverviewPanel.Show(true);
		SkillTreeOverviewPanel.Show(true);
		ShipDesignOverviewPanel.RefreshNow();
		HeroInspectionCard.Refresh();
		SkillTreeOverviewPanel.RefreshNow();
	}

	protected override void Refresh()
	{
		base.Refresh();
		HeroInspectionCard.Refresh();
	}

	/// <summary>
	/// The ship design child is unbound and hidden as soon as hiding starts.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		ShipDesignOverviewPanel.Unbind();
		ShipDesignOverviewPanel.Hide(true);
	}

	/// <summary>
	/// The skill tree stays visible until hiding ends, then is hidden before the base finishes.
	/// </summary>
	protected override void OnEndHide()
	{
		SkillTreeOverviewPanel.Hide(true);
		base.OnEndHide();
	}
}
