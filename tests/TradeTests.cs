using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Xunit;

[Collection("Databases")]
public class TradeTests
{
	[Fact]
	public void AtTurnEndAResourceLotBooksTheTurnAndRestocksUpToItsMaximum()
	{
		SimulationDescriptor tradableClass = new SimulationDescriptor("ClassTradable", "Class");
		tradableClass.SimulationPropertyDescriptors = new SimulationPropertyDescriptor[]
		{
			new SimulationPropertyDescriptor(SimulationProperties.Tradable.MaximumQuantity, 10f),
			new SimulationPropertyDescriptor(SimulationProperties.TradableResource.StockIncreasePerTurn, 5f)
		};
		Databases.GetOrCreateDatabase<SimulationDescriptor>().Touch(tradableClass);
		TradableResourceDefinition definition = new TradableResourceDefinition();
		definition.Name = "TradeTestsResource";
		TradableResource lot = new TradableResource(1UL, 8, definition, "EmpireMoney");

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
}
