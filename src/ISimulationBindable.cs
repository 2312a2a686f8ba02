/*
 * Binds to and unbinds from a simulation object wrapper, optionally asking for automatic
 * unbinding.
 */
using Cyrotor.Unity.Simulation;

public interface ISimulationBindable
{
	void BindSimulation(SimulationObjectWrapper context, bool autoUnbind = false);

	void UnbindSimulation(SimulationObjectWrapper context);
}
