/// <summary>
/// Exposes a colonized system's growth stock, max and net, and its population count. It also gives
/// the next population change and the turns left before it.
/// </summary>
public interface ISystemGrowthProvider
{
	float RelativeSystemGrowthStock { get; }

	float RelativeSystemGrowthMax { get; }

	float NetSystemGrowth { get; }

	int TurnsBeforeChange { get; }

	int PopulationCount { get; }

	Population NextChangingPopulation { get; }

	ColonizedStarSystem ColonizedStarSystem { get; }

	PopulationChange NextChange { get; }
}
