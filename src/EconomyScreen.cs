/*
 * Loads the trade companies panel and creates and loads the inflation side panel; Unload undoes
 * this in reverse order. The marketplace panel follows the game's create and release events. On
 * show, the marketplace panel always appears, and the Economy tab also binds the trade companies
 * panel to the player's empire and shows the inflation panel. On hide, the inflation panel goes
 * first, and at the end each panel still shown is hidden at once.
 */
using System.Collections;
using UnityEngine;

// The game's economy screen, with tabs; the marketplace panel shows whichever tab it opens on, the
// Economy tab adds the trading companies panel and the inflation side panel.
public class EconomyScreen : GuiScreen
{
	public MarketplacePanel MarketplacePanel;

	public TradeCompaniesPanel TradeCompaniesPanel;

	public Transform InflationSidePanelPrefab;

	public enum TabName
	{
		Economy,
		Marketplace
	}

	public EconomyScreen.TabName CurrentTabName { get; set; }

	public InflationSidePanel InflationSidePanel { get; private set; }

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.TradeCompaniesPanel.Load();
		// The side panel must exist before Load is called on it and before OnBeginShow can show
		// it.
		this.InflationSidePanel = this.sidePanelsWindow.AddSidePanel<InflationSidePanel>(this.InflationSidePanelPrefab);
		this.InflationSidePanel.Load();
	}

	protected override void Unload()
	{
		this.sidePanelsWindow.RemoveSidePanel(this.InflationSidePanel);
		this.TradeCompaniesPanel.Unload();
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		this.MarketplacePanel.OnGameCreated();
	}

	protected override void OnGameReleasing()
	{
		this.MarketplacePanel.OnGameReleasing();
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.MarketplacePanel.Show(instant);
		if (this.CurrentTabName == EconomyScreen.TabName.Economy)
		{
			this.TradeCompaniesPanel.BindInspectedEmpire(Gui.PlayerEmpire);
			this.TradeCompaniesPanel.Show(instant);
			this.sidePanelsWindow.ShowSidePanel(this.InflationSidePanel);
			// Runs after ShowSidePanel, so the inflation panel is among the visible panels
			// refreshed.
			this.sidePanelsWindow.RefreshVisibleSidePanelsNow();
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		this.sidePanelsWindow.HideSidePanel(this.InflationSidePanel);
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		if (this.MarketplacePanel.Shown)
		{
			this.MarketplacePanel.Hide(true);
		}
		// The trade companies panel is shown and bound only under the Economy tab, so unbinding
		// here pairs with the bind in OnBeginShow and happens after the hide.
		if (this.TradeCompaniesPanel.Shown)
		{
			this.TradeCompaniesPanel.Hide(true);
			this.TradeCompaniesPanel.UnbindInspectedEmpire();
		}
		base.OnEndHide();
	}
}
