using System.Collections.Generic;

/// <summary>
/// The marketplace part listing the sections of items the inspected empire can buy.
/// </summary>
public class MarketplaceBuyableItemsPanel : GuiPanel
{
	public MarketplacePanel MarketplacePanel { get; private set; }

	public GuiEmpire InspectedGuiEmpire { get; private set; }

	public List<IGuiTradableSection> AvailableGuiTradableSections { get; } = new List<IGuiTradableSection>();

	public void Bind(MarketplacePanel marketplacePanel, GuiEmpire inspectedGuiEmpire)
	{
		this.MarketplacePanel = marketplacePanel;
		this.InspectedGuiEmpire = inspectedGuiEmpire;
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.MarketplacePanel = null;
		this.InspectedGuiEmpire = null;
	}

	public void RefreshInteraction()
	{
		this.AgeTransform.Enable = this.MarketplacePanel != null && this.MarketplacePanel.AllowInteraction;
	}
}
