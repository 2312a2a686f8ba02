/*
 * Exposes an anomaly name, its planet's title and any reduction action in progress.
 */
using Cyrotor;

public interface IAnomalyReductionProvider
{
	ReduceAnomalyEmpireLocalAction AnomalyReductionInProgress { get; }

	StaticString AnomalyName { get; }

	string PlanetTitle { get; }
}
