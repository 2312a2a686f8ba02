/*
 * Builds an array of parameter values from a given simulation object context.
 */
using Cyrotor.Unity.Simulation;

public interface IDescriptorEffectProviderWithParameters
{
	object[] GetParameters(SimulationObject context);
}
