/*
 * Supplies assimilation simulation descriptors, along with a default class name as a StaticString.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface IAssimilationEffectsProvider
{
	StaticString DefaultClass { get; }

	IEnumerable<SimulationDescriptor> GetAssimilationDescriptors();
}
