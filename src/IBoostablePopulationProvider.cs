/*
 * Exposes the affinity name of a population that boosts can act on.
 */
using Cyrotor;

public interface IBoostablePopulationProvider
{
	StaticString AffinityName { get; }
}
