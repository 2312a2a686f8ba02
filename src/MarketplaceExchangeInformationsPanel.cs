/// <summary>
/// The marketplace part showing exchange rates and information.
/// </summary>
public class MarketplaceExchangeInformationsPanel : GuiPanel
{
	public MarketplacePanel MarketplacePanel { get; private set; }

	public GuiEmpire InspectedGuiEmpire { get; private set; }

	/// <summary>
	/// Marks the panel dirty so its next refresh reads the new pair; Unbind clears both without
	/// doing so.
	/// </summary>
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
}
