/*
 * Checks that DepartmentOfTheTreasury.GetFinalCosts applies the stock location's cost reductions
 * to a set of construction costs. A test object plays both the resolution context and the cost
 * provider. It hands over one CostReduction whose entries each name a property on the stock
 * object, a reduction type and a priority.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Xunit;

public class EconomyTests
{
	[Fact]
	public void ProductionCostsAreCutByTheStockLocationsReductionsPriorityAfterPriority()
	{
		SimulationObject stock = new SimulationObject("EconomyTestsStock");
		// The assertions below expect the two priority-0 production reductions to combine as 0.2 +
		// 0.3 = 0.5, taking 100 to 50, and the priority-2 one to then halve that to 25;
		// multiplying all three instead would give 100 × 0.8 × 0.7 × 0.5 = 28.
		stock.SetPropertyBaseValue("ReductionA", 0.2f);
		stock.SetPropertyBaseValue("ReductionB", 0.3f);
		stock.SetPropertyBaseValue("ReductionC", 0.5f);
		stock.SetPropertyBaseValue("ReductionD", 0.9f);
		CostReduction reduction = new CostReduction();
		reduction.PropertyByType = new CostReduction.ReductionPropertyByReductionType[]
		{
			EconomyTests.Reduction("ReductionA", CostReduction.ReductionType.Production, 0),
			EconomyTests.Reduction("ReductionB", CostReduction.ReductionType.Production, 0),
			EconomyTests.Reduction("ReductionC", CostReduction.ReductionType.Production, 2),
			EconomyTests.Reduction("ReductionD", CostReduction.ReductionType.Buyout, 0)
		};
		EconomyTests.Context context = new EconomyTests.Context(stock, reduction);
		ICost[] initial = new ICost[]
		{
			new ConstructionCost(DepartmentOfTheTreasury.Resources.SystemProduction, 100f, false, false),
			new ConstructionCost(DepartmentOfTheTreasury.Resources.SystemProduction, 100f, true, false),
			new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, 100f, false, false)
		};

		ICost[] final = DepartmentOfTheTreasury.GetFinalCosts(context, context, initial);

		Assert.Equal(25f, final[0].GetValue(), 3);
		// The second cost differs from the first only in its third constructor argument, and it is
		// expected to keep its full 100.
		Assert.Equal(100f, final[1].GetValue(), 3);
		// The money cost is expected untouched: neither the production entries nor the buyout
		// entry at 0.9 change it, and its resource stays EmpireMoney.
		Assert.Equal(100f, final[2].GetValue(), 3);
		Assert.Equal(DepartmentOfTheTreasury.Resources.EmpireMoney, final[2].ResourceName);
	}

	/// <summary>
	/// Builds one reduction entry, naming a property whose base value is set on the stock object.
	/// </summary>
	private static CostReduction.ReductionPropertyByReductionType Reduction(string propertyName, CostReduction.ReductionType type, int priority)
	{
		CostReduction.ReductionPropertyByReductionType reduction = new CostReduction.ReductionPropertyByReductionType();
		reduction.PropertyName = propertyName;
		reduction.Type = type;
		reduction.Priority = priority;
		return reduction;
	}

	/// <summary>
	/// Only the stock location's simulation object and the cost reductions are filled; every other
	/// member stays at its default.
	/// </summary>
	private class Context : ICostResolutionContext, ICostProvider
	{
		public Context(SimulationObject stock, CostReduction reduction)
		{
			this.StockLocationSimulationObject = stock;
			this.CostReductions = new CostReduction[] { reduction };
		}

		public Empire Empire { get; set; }

		public SimulationObject SimulationObject { get; set; }

		public SimulationObject StockLocationSimulationObject { get; set; }

		public IGameEntity StockLocation { get; set; }

		public float BuyoutCostModifier { get; set; }

		public CostReduction[] CostReductions { get; set; }

		public ICost[] Costs { get; set; }

		public IStock[] CurrentStocks { get; set; }
	}
}
