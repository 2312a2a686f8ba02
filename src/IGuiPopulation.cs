/*
 * Joins the display contract of IGuiPopulationRelated with IBoostablePopulationProvider. It adds
 * read-only names, political trait definitions, collection bonus items and a simulation object,
 * plus a query on whether a given Empire has assimilated the population.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface IGuiPopulation : IGuiPopulationRelated, IBoostablePopulationProvider
{
	StaticString Name
	{
		get;
	}

	StaticString AffinityName
	{
		get;
	}

	PopulationPoliticalTraitDefinition[] PopulationPoliticalTraitDefinitions
	{
		get;
	}

	PopulationCollectionBonusTrait.Item[] CollectionBonuses
	{
		get;
	}

	SimulationObject EmpirePopulationSimulationObject
	{
		get;
	}

	bool IsAssimilatedBy(Empire empire);
}
