/*
 * Creates the empire screen's two side panels when it loads and removes them in reverse order on
 * unload. Showing binds both panels to the player's empire, shows them and refreshes them at once.
 * Hiding hides each panel before unbinding it.
 */
using System.Collections;
using UnityEngine;

// The game's empire screen, with tabs; its side panels describe the player's empire and tell its status.
public class EmpireScreen : GuiScreen
{
	public Transform EmpireDescriptionSidePanelPrefab;

	public Transform EmpireStatusSidePanelPrefab;

	public enum TabName
	{
		SystemsList
	}

	public EmpireScreen.TabName CurrentTabName { get; set; }

	public EmpireDescriptionSidePanel EmpireDescriptionSidePanel { get; private set; }

	public EmpireStatusSidePanel EmpireStatusSidePanel { get; private set; }

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The panels are created once per load; showing and hiding only rebind them.
		this.EmpireDescriptionSidePanel = this.sidePanelsWindow.AddSidePanel<EmpireDescriptionSidePanel>(this.EmpireDescriptionSidePanelPrefab);
		this.EmpireStatusSidePanel = this.sidePanelsWindow.AddSidePanel<EmpireStatusSidePanel>(this.EmpireStatusSidePanelPrefab);
	}

	protected override void Unload()
	{
		this.sidePanelsWindow.RemoveSidePanel(this.EmpireStatusSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.EmpireDescriptionSidePanel);
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.EmpireDescriptionSidePanel.Bind(Gui.PlayerEmpire);
		this.sidePanelsWindow.ShowSidePanel(this.EmpireDescriptionSidePanel);
		// The cast gives null when the player's empire is not a MajorEmpire.
		this.EmpireStatusSidePanel.Bind(Gui.PlayerEmpire as MajorEmpire);
		this.sidePanelsWindow.ShowSidePanel(this.EmpireStatusSidePanel);
		this.sidePanelsWindow.RefreshVisibleSidePanelsNow();
	}

	protected override void OnBeginHide(bool instant)
	{
		this.sidePanelsWindow.HideSidePanel(this.EmpireStatusSidePanel);
		this.EmpireStatusSidePanel.Unbind();
		this.sidePanelsWindow.HideSidePanel(this.EmpireDescriptionSidePanel);
		this.EmpireDescriptionSidePanel.Unbind();
		base.OnBeginHide(instant);
	}
}
