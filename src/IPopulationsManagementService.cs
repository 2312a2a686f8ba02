/*
 * Population rules by affinity or population name: whether a population can move or be destroyed,
 * which populations a luxury maps to, and each population's luxury. Each empire has timed
 * population boosts, with a cost, a duration and an apply step. CreateSuperPopulation adds one
 * from a population definition.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IPopulationsManagementService : IService
{
	void ApplyPopulationBoost(Empire empire, StaticString populationName, int duration);

	bool CanMovePopulation(StaticString affinityName);

	IEnumerable<StaticString> FindPopulationFromLuxury(StaticString luxury);

	PopulationBoost GetPopulationBoost(Empire empire, StaticString populationName);

	ResourceStock GetPopulationBoostCost(Empire empire, StaticString populationName);

	int GetPopulationBoostDuration(Empire empire);

	StaticString GetPopulationLuxury(StaticString populationName);

	bool CanDestroyPopulation(StaticString affinityName);

	void CreateSuperPopulation(PopulationDefinition population);
}
