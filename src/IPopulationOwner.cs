using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// Something that holds populations, one per affinity.
/// </summary>
public interface IPopulationOwner<T> where T : Population
{
	Empire Empire { get; }

	Dictionary<StaticString, T> PopulationsByAffinity { get; }

	int PopulationCount { get; }

	bool CanMovePopulation { get; }

	T GetPopulationByAffinity(StaticString affinity);
}
