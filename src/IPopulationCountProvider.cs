/// <summary>
/// Gives a count context string and the population count an empire can see.
/// </summary>
public interface IPopulationCountProvider
{
	string PopulationCountContext { get; }

	int GetVisiblePopulationCount(Empire empire);
}
