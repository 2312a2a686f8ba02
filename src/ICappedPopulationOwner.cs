/// <summary>
/// A population owner with a population cap.
/// </summary>
public interface ICappedPopulationOwner<T> : IPopulationOwner<T> where T : Population
{
	int MaxPopulation { get; }

	int BaseMaxPopulation { get; }
}
