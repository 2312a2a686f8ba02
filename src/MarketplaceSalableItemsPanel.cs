/// <summary>
/// The marketplace part listing what the inspected empire can sell.
/// </summary>
public class MarketplaceSalableItemsPanel : GuiPanel
{
	public MarketplacePanel MarketplacePanel { get; private set; }

	public GuiEmpire InspectedGuiEmpire { get; private set; }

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
