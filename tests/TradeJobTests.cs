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
			EconomyScreen screen = TradeJobTests.Open<EconomyScreen>();
			MarketplaceBuyableItemsPanel buyPanel = screen.MarketplacePanel.BuyableItemsPanel;
			MarketplaceSalableItemsPanel sellPanel = screen.MarketplacePanel.SalableItemsPanel;
			if (turn == 1)
			{
				listed.AddRange(buyPanel.AvailableGuiTradableSections.SelectMany(section => section.GuiTradables).Select(tradable => ((GuiBuyable)tradable).Tradable.GetReferenceName().ToString()));
				foreach (string name in new string[] { "Strategic1", "Strategic2" })
				{
					TradeJobTests.Line(buyPanel.TradablesTable, name).Toggle.Switch();
					TradeJobTests.Line(buyPanel.TradablesTable, name).Toggle.Switch();
				}
				TradeJobTests.Click(buyPanel, "OnBuyCb", new object[] { null });
			}
			else if (turn == 2)
			{
				strategic[0] = empire.GetPropertyValue("EmpireStrategic1Stock");
				strategic[1] = empire.GetPropertyValue("EmpireStrategic2Stock");
				research[0] = empire.GetPropertyValue("EmpireResearchStock");
				foreach (GuiTableLineBuyable line in sellPanel.TradablesTable.GetChildren<GuiTableLineBuyable>(false).Where(line => line.GuiTradable.Quantity > 0))
				{
					line.Toggle.Switch();
				}
				TradeJobTests.Click(sellPanel, "OnSellCb", new object[] { null });
				// All the research (about 96 credits), then the eight left of the second (about 95): the player can't pay for both.
				for (int click = 0; click < 28; click++)
				{
					TradeJobTests.Line(buyPanel.TradablesTable, click < 20 ? "EmpireResearch" : "Strategic2").Toggle.Switch();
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

	// A fleet of a scout and a colonizer sold from the fleets screen and a hero from the academy screen (its sell
	// button, confirmed) leave the player for the market's ship and hero categories, and the player is paid their prices.
	[Fact]
	public void AShipSoldFromTheFleetsScreenAndAHeroFromTheAcademyGoToTheMarketForTheirPrices()
	{
		float[] money = new float[2];
		float prices = 0f;
		List<Ship> ships = new List<Ship>();
		Hero hero = null;
		string log = HackingJobTests.Play(4, false, turn =>
		{
			Empire empire = (Empire)Game.GetGame().Empires[0];
			ITradingManagementService market = Services.GetService<ITradingManagementService>();
			if (turn == 1)
			{
				HackingJobTests.Post(new OrderRecruitHero(0, "HeroPilotAurora", 0));
				Dictionary<Cyrotor.StaticString, int> designs = new Dictionary<Cyrotor.StaticString, int>();
				designs.Add(new Cyrotor.StaticString("ShipDesignScout"), 1);
				designs.Add(new Cyrotor.StaticString("ShipDesignColonizer"), 1);
				HackingJobTests.Post(new OrderCreateFleetFromShipDesignName(0, empire.GetAgency<DepartmentOfDefense>().Fleets[0].NodePosition, designs));
			}
			else if (turn == 2)
			{
				ships.AddRange(empire.GetAgency<DepartmentOfDefense>().Fleets[1].Ships);
				hero = empire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0];
				money[0] = empire.GetPropertyValue("EmpireMoney") + empire.GetPropertyValue("NetEmpireMoney");
				prices = market.GetTradablePrice(TradableTransactionType.Sellout, "EmpireMoney", empire, ships.Sum(ship => market.GetTradableShipValue(ship)) + market.GetTradableHeroValue(hero));
				// A click on the scout's docking slot opens the fleets screen, whose fleet line selects its ship; its sell button asks first.
				Fleet scouts = empire.GetAgency<DepartmentOfDefense>().Fleets[1];
				Services.GetService<Cyrotor.Unity.View.ICursorService>().Select(Services.GetService<IVisibleDockingSlotRepositoryService>().GetDockingSlotWithFleet(scouts));
				FleetsScreen fleets = Gui.GuiService.GetWindow<FleetsScreen>(false);
				Assert.True(fleets.Shown);
				fleets.FleetsManagementPanel.FleetLinesTable.GetChildren<FleetLine>(false).Find(line => line.GuiGarrison.Garrison == scouts).SendMessage("OnToggleCb", null);
				fleets.RefreshNow();
				fleets.ShipsManagementPanel.SendMessage("OnSellCb", null);
				TradeJobTests.Click(Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(false), "OnValidateCb");
				AcademyScreen academy = TradeJobTests.Open<AcademyScreen>();
				Assert.Same(hero, academy.SelectedHero);
				Assert.True(academy.HeroSellButton.Enable);
				TradeJobTests.Click(academy, "OnSellCb");
				TradeJobTests.Click(academy, "OnConfirmSell", null, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
			}
			else if (turn == 3)
			{
				money[1] = empire.GetPropertyValue("EmpireMoney");
			}
		});

		Game game = Game.GetGame();
		ITradingManagementService finished = Services.GetService<ITradingManagementService>();
		Assert.True(ships.Count == 2 && hero != null, log);
		Assert.Empty(game.Empires[0].GetAgency<DepartmentOfDefense>().Fleets.SelectMany(fleet => fleet.Ships).Intersect(ships));
		Assert.Empty(game.Empires[0].GetAgency<DepartmentOfEducation>().ActiveHeroes);
		Assert.Equal(2, finished.GetTradablesByCategory(TradableShipDefinition.ReadOnlyTradableCategoryDefinitionName).Count());
		Assert.Single(finished.GetTradablesByCategory(TradableHeroDefinition.ReadOnlyTradableCategoryDefinitionName));
		Assert.True(prices > 0f, log);
		Assert.Equal(prices, money[1] - money[0], 3);
	}

	// A scout sold from the fleets screen is bought back from the economy screen's market: it comes as a
	// mercenary in a new fleet of the player's at the home system, and its lot leaves the market.
	[Fact]
	public void AShipLotBoughtFromTheMarketArrivesInANewFleetAtTheHomeSystem()
	{
		Ship scout = null;
		Fleet bought = null;
		NodePosition home = NodePosition.Invalid;
		string log = HackingJobTests.Play(5, false, turn =>
		{
			Empire empire = (Empire)Game.GetGame().Empires[0];
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
				HackingJobTests.Post(new OrderCreateFleetFromShipDesignName(0, defense.Fleets[0].NodePosition, new Dictionary<Cyrotor.StaticString, int> { { "ShipDesignScout", 1 } }));
			}
			else if (turn == 2)
			{
				scout = defense.Fleets.Last().Ships.First();
				FleetsScreenTests.OpenTheFleetsScreen(defense.Fleets.Last()).ShipsManagementPanel.SendMessage("OnSellCb", null);
				TradeJobTests.Click(Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(false), "OnValidateCb");
			}
			else if (turn == 3)
			{
				MarketplaceBuyableItemsPanel buyPanel = TradeJobTests.Open<EconomyScreen>().MarketplacePanel.BuyableItemsPanel;
				TradeJobTests.Line(buyPanel.TradablesTable, "ShipDesignScout").Toggle.Switch();
				TradeJobTests.Click(buyPanel, "OnBuyCb", new object[] { null });
			}
			else if (turn == 4)
			{
				home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystemNode.NodePosition;
				bought = defense.Fleets.FirstOrDefault(fleet => fleet.Ships.Contains(scout));
			}
		});

		Assert.True(bought != null, log);
		Assert.True(bought.GUID.IsValid);
		Assert.Equal(home, bought.NodePosition);
		Assert.Same(Game.GetGame().Empires[0], scout.Empire);
		Assert.True(scout.IsMercenary);
		Assert.Empty(Services.GetService<ITradingManagementService>().GetTradablesByCategory(TradableShipDefinition.ReadOnlyTradableCategoryDefinitionName));
	}

	// The control banner's toggle opens the screen.
	private static T Open<T>() where T : GuiScreen
	{
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is T);
		if (!toggle.Screen.Shown)
		{
			toggle.Toggle.Switch();
		}
		Assert.True(toggle.Screen.Shown);
		return (T)toggle.Screen;
	}

	// The buy list's line of a lot.
	private static GuiTableLineBuyable Line(AgeTransform table, string name)
	{
		return table.GetChildren<GuiTableLineBuyable>(false).First(line => ((GuiBuyable)line.GuiTradable).Tradable.GetReferenceName() == name);
	}

	private static void Click(object panel, string handler, params object[] arguments)
	{
		panel.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, arguments);
	}
}
