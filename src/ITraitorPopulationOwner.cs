/*
 * Owns traitor populations and exposes them read-only. It adds and removes them with optional
 * silencing, counts and finds them per empire or by GUID, and loads them from a game.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

public interface ITraitorPopulationOwner
{
	ReadOnlyCollection<TraitorPopulation> TraitorPopulations { get; }

	void LoadGame(Game game);

	void AddTraitorPopulation(TraitorPopulation population, bool silent = false);

	void RemoveTraitorPopulation(TraitorPopulation population, bool silent = false, bool destroy = false);

	/// <summary>
	/// Takes a count and a list of traitor populations and answers with a bool, unlike the
	/// single-population remove.
	/// </summary>
	bool RemoveTraitors(int count, List<TraitorPopulation> traitorsList, bool silent = false);

	bool HasTraitors(Empire empire);

	int GetTraitorsCount(Empire empire);

	TraitorPopulation GetTraitorPopulation(GameEntityGUID guid);

	TraitorPopulation GetTraitorPopulationSuitableForEmpire(Empire empire);

	Empire GetEmpire();
}
