using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The galaxy's own upkeep: the reserve levels of planets.
/// </summary>
public interface IGalaxyManagementService : IService
{
	void ComputePlanetReserveLevels(SimulationObjectWrapper mainPlanet, SimulationObjectWrapper optionalPlanet);
}
