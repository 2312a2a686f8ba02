/*
 * Gives a default class name and the simulation descriptors for a law's upkeep.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface ILawUpkeepProvider
{
	StaticString DefaultClass { get; }

	IEnumerable<SimulationDescriptor> GetUpkeepDescriptors();
}
