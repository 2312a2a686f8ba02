using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Xunit;

[Collection("Start")]
public class TradeJobTests
{
	// The economy screen's marketplace tab lists the market's lots: two strategic resources bought
	// from the buy panel are sold back, one of each, from the sell panel; a purchase beyond the
	// player's money is refused.
	[Fact]
	public void TheMarketPanelsListTheLotsBuyAndSellThemAndRefuseWhatThePlayerCannotAfford()
	{
		List<string> listed = new List<string>();
		float[] strategic = new float[4];
		float[] research = new float[2];
		string log = HackingJobTests.Play(4, false, turn =>
		{
			Empire empire = (Empire)Game.GetGame().Empires[0];
			EconomyScreen screen = Gui.GuiService.GetWindow<EconomyScreen>(true);
			screen.CurrentTabName = EconomyScreen.TabName.Marketplace;
			Gui.GuiService.ShowWindow(screen);
			MarketplaceBuyableItemsPanel buyPanel = screen.MarketplacePanel.BuyableItemsPanel;
			MarketplaceSalableItemsPanel sellPanel = screen.MarketplacePanel.SalableItemsPanel;
			if (turn == 1)
			{
				listed.AddRange(buyPanel.AvailableGuiTradableSections.SelectMany(section => section.GuiTradables).Select(tradable => ((GuiBuyable)tradable).Tradable.GetReferenceName().ToString()));
				foreach (string name in new string[] { "Strategic1", "Strategic2" })
				{
					TradeJobTests.Click(buyPanel, "OnSelectTradableCb", TradeJobTests.Lot(buyPanel, name));
					TradeJobTests.Click(buyPanel, "OnSelectTradableCb", TradeJobTests.Lot(buyPanel, name));
				}
				TradeJobTests.Click(buyPanel, "OnBuyCb", new object[] { null });
			}
			else if (turn == 2)
			{
				strategic[0] = empire.GetPropertyValue("EmpireStrategic1Stock");
				strategic[1] = empire.GetPropertyValue("EmpireStrategic2Stock");
				research[0] = empire.GetPropertyValue("EmpireResearchStock");
				foreach (IGuiTradable tradable in sellPanel.AvailableGuiTradableSections.SelectMany(section => section.GuiTradables).Where(tradable => tradable.Quantity > 0).ToList())
				{
					TradeJobTests.Click(sellPanel, "OnSelectTradableCb", tradable);
				}
				TradeJobTests.Click(sellPanel, "OnSellCb", new object[] { null });
				// All the research (about 96 credits), then the eight left of the second (about 95): the player can't pay for both.
				for (int click = 0; click < 28; click++)
				{
					TradeJobTests.Click(buyPanel, "OnSelectTradableCb", TradeJobTests.Lot(buyPanel, click < 20 ? "EmpireResearch" : "Strategic2"));
				}
				TradeJobTests.Click(buyPanel, "OnBuyCb", new object[] { null });
			}
			else if (turn == 3)
			{
				strategic[2] = empire.GetPropertyValue("EmpireStrategic1Stock");
				strategic[3] = empire.GetPropertyValue("EmpireStrategic2Stock");
				research[1] = empire.GetPropertyValue("EmpireResearchStock");
			}
		});

		Assert.True(listed.Contains("Strategic1") && listed.Contains("Strategic2") && listed.Contains("EmpireResearch"), log);
		Assert.Equal(new float[] { 2f, 2f, 1f, 1f }, strategic);
		Assert.Equal(research[0] + 20f, research[1]);
		Assert.Contains("OrderBuyoutTradable preprocessor failed: Cannot afford", log);
	}

	private static IGuiTradable Lot(MarketplaceBuyableItemsPanel panel, string name)
	{
		return panel.AvailableGuiTradableSections.SelectMany(section => section.GuiTradables).First(tradable => ((GuiBuyable)tradable).Tradable.GetReferenceName() == name);
	}

	private static void Click(object panel, string handler, params object[] arguments)
	{
		panel.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, arguments);
	}
}
