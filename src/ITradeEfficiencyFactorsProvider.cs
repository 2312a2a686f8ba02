/// <summary>
/// Exposes trade efficiency factors: structure name, node and colony neighbour counts, system
/// level, population, route income modifier and assigned hero.
/// </summary>
public interface ITradeEfficiencyFactorsProvider
{
	string TradingStructureDefinitionName { get; }

	int NodeNeighboursCount { get; }

	int ColonyNeighboursCount { get; }

	int SystemLevel { get; }

	float Population { get; }

	float TradingRouteIncomeModifier { get; }

	Hero AssignedHero { get; }
}
