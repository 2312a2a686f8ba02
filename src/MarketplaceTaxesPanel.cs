/*
 * Keeps the marketplace panel and inspected empire between Bind and Unbind. A tax rate change from
 * the panel is posted as an order only when the inspected empire owns the marketplace.
 */
using Cyrotor.Unity.Framework;

/// <summary>
/// The marketplace part showing the taxes on trades; the marketplace's owner sets its tax rate here.
/// </summary>
public class MarketplaceTaxesPanel : GuiPanel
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

	private void OnTaxRateChangeCb(float taxRate)
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Empire empire = this.InspectedGuiEmpire.Empire;
		// A change made while another empire owns the marketplace is dropped with no order. The
		// rate itself is changed only by the posted order, not by anything here.
		if (tradingManagementService.Owner == empire)
		{
			empire.PlayerControllers.Client.PostOrder(new OrderSetMarketplaceTaxRate(empire.Index, taxRate));
		}
	}
}
