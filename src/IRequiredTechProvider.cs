/*
 * Returns a technology requirement as a string, worked out for the simulation object passed as
 * context.
 */
using Cyrotor.Unity.Simulation;

public interface IRequiredTechProvider
{
	string GetTechRequirement(SimulationObject context);
}
