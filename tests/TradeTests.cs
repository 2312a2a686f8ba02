/*
 * Unit checks of the market's resource lots, run outside a game against hand-built definitions
 * written into the shared databases and services. The first drives one lot's EndTurn on its own;
 * the second registers the data and services a TradingManager needs, loads it, lists a lot, lets a
 * buyer take part of it, and reads the lot's value after the turn before the buy and after the
 * turn of the buy.
 */
using System;
using System.Collections;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Xunit;

/// <summary>
/// xUnit runs tests of one collection one after another; each test here writes global databases and
/// services, and the victory tests share this collection.
/// </summary>
[Collection("Databases")]
public class TradeTests
{
	[Fact]
	public void AtTurnEndAResourceLotBooksTheTurnAndRestocksUpToItsMaximum()
	{
		// Touching this class descriptor into the global database gives the lot below its limits:
		// at most 10 units, and 5 more each turn.
		SimulationDescriptor tradableClass = new SimulationDescriptor("ClassTradable", "Class");
		tradableClass.SimulationPropertyDescriptors = new SimulationPropertyDescriptor[]
		{
			new SimulationPropertyDescriptor(SimulationProperties.Tradable.MaximumQuantity, 10f),
			new SimulationPropertyDescriptor(SimulationProperties.TradableResource.StockIncreasePerTurn, 5f)
		};
		Databases.GetOrCreateDatabase<SimulationDescriptor>().Touch(tradableClass);
		TradableResourceDefinition definition = new TradableResourceDefinition();
		definition.Name = "TradeTestsResource";
		// The lot starts with 8 units, under its maximum of 10.
		TradableResource lot = new TradableResource(1UL, 8, definition, "EmpireMoney");

		// Ending turn 3 moves the 8 units into the last turn's counts and the history, and
		// restocks: 8 + 5 would be 13, so the quantity stops at the maximum of 10.
		lot.EndTurn(3);

		Assert.Equal(8, lot.QuantitySoldLastTurn);
		Assert.Equal(0, lot.QuantityBoughtLastTurn);
		Assert.Equal(5, lot.QuantitySoldThisTurn);
		Assert.Equal(0, lot.TurnsSinceLastTimeSold);
		Assert.Equal(1, lot.TurnsSinceLastTimeBought);
		Assert.Equal(10, lot.Quantity);
		Assert.Equal(3, lot.History[0].Turn);
		Assert.Equal(8, lot.History[0].Quantity);
	}

	[Fact]
	public void ABoughtResourceIsTakenOnceFromTheMarketAndItsPriceRisesAtTheTurnsEnd()
	{
		Database<SimulationDescriptor> data = new Database<SimulationDescriptor>();
		// The game's own descriptor file, read from the Data folder beside the test binaries,
		// supplies the category, subcategory and tradable classes; only those three are touched
		// into the global database.
		data.LoadXmlFile(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "SimulationDescriptors.xml"));
		foreach (string name in new string[] { "ClassTradableCategory", "ClassTradableSubCategory", "ClassTradable" })
		{
			Databases.GetOrCreateDatabase<SimulationDescriptor>().Touch(data.GetValue(name));
		}
		// The subcategory is loaded before the category that names it; the resource definition's
		// XML gives a base price of 4 and a starting quantity of 20.
		Databases.GetOrCreateDatabase<TradableSubCategoryDefinition>().LoadXml(new StringReader("<Datatable><TradableSubCategoryDefinition Name=\"TradeTestsSubCategory\" SectionName=\"TradeTests\" /></Datatable>"));
		Databases.GetOrCreateDatabase<TradableCategoryDefinition>().LoadXml(new StringReader("<Datatable><TradableCategoryDefinition Name=\"TradeTestsCategory\"><SubCategory Name=\"TradeTestsSubCategory\" /></TradableCategoryDefinition></Datatable>"));
		Databases.GetOrCreateDatabase<TradableDefinition>().LoadXml(new StringReader("<Datatable><TradableResourceDefinition Name=\"TradableResourceTradeTestsStock\" Category=\"TradeTestsCategory\" SubCategory=\"TradeTestsSubCategory\"><BasePrice>4</BasePrice><StartingQuantity>20</StartingQuantity></TradableResourceDefinition></Datatable>"), typeof(TradableResourceDefinition));
		// This ties the resource to the TradeTestsStock property, the one the buyer's descriptor
		// below adds and the assert reads.
		Databases.GetOrCreateDatabase<ResourceDefinition>().LoadXml(new StringReader("<Datatable><ResourceDefinition Name=\"TradeTestsStock\"><ResourceLocation Path=\".\" ResourceStockPropertyName=\"TradeTestsStock\" NetResourcePropertyName=\"TradeTestsNet\"/></ResourceDefinition></Datatable>"));
		Databases.GetOrCreateDatabase<RecipeIngredientDefinition>();
		Databases.GetOrCreateDatabase<RecipeSpecialEffectDefinition>();
		Databases.GetOrCreateDatabase<RecipeSlotDefinition>();
		Services.AddService<IEndTurnService>(new EndTurnService());
		Services.AddService<Cyrotor.Unity.Event.IEventService>(new Cyrotor.Unity.Event.EventService());
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		TradingManager market = new UnityEngine.GameObject("TradeTests").AddComponent<TradingManager>();
		Services.AddService<ITradingManagementService>(market);
		// Steps.Run drains the load coroutine and any it yields, so the market is loaded before
		// the lot is listed.
		Steps.Run(market.LoadGame(new Game()));
		Empire buyer = new Empire(new GameEntityGUID(900UL), "TradeTestsEmpire", null, 0);
		SimulationDescriptor stock = new SimulationDescriptor("TradeTestsStocks", "TradeTests");
		// The buyer starts with 0 in the stock property that the purchase fills.
		stock.SimulationPropertyDescriptors = new SimulationPropertyDescriptor[] { new SimulationPropertyDescriptor("TradeTestsStock", 0f) { IsSealed = true } };
		buyer.AddDescriptor(stock);
		DepartmentOfTheTreasury treasury = new DepartmentOfTheTreasury(buyer);
		buyer.AddAgency(treasury);
		Steps.Run(treasury.Initialize());
		// The UID comes from the loaded market; the lot holds 20 units at a base value of 4.
		TradableResource lot = new TradableResource(market.GenerateUID(), 20, TradableResourceDefinition.GetTradableDefinition("TradeTestsStock"), "TradeTestsStock");
		lot.BaseValue = 4f;
		Assert.True(market.TryCollectTradable(lot));
		// One turn ends before the buy, so price holds the value after a turn with nothing bought:
		// 3.2, below the base of 4.
		market.ClientEndTurn();
		float price = lot.Value;

		// The buyer takes 2 of the 20 units.
		Assert.True(market.TryConsumeAndAllocateTradable(lot.UID, 2, buyer, GameEntityGUID.Zero, NodePosition.Invalid));
		market.ClientEndTurn();

		// 20 - 2 = 18 and the buyer's stock goes from 0 to 2; the value rising from 3.2 to 4.4
		// after this turn follows the purchase.
		Assert.Equal(18, lot.Quantity);
		Assert.Equal(2f, buyer.GetPropertyValue("TradeTestsStock"));
		Assert.Equal(3.2f, price, 3);
		Assert.Equal(4.4f, lot.Value, 3);
	}
}
