/*
 * Exposes one simulation object; the property-name provider extends it.
 */
using Cyrotor.Unity.Simulation;

public interface ISimulationObjectProvider
{
	SimulationObject SimulationObject { get; }
}
