/*
 * Lists special simulation descriptors and the default class to file them under.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface IDescriptorSpecialEffectProvider
{
	StaticString DefaultClass { get; }

	IEnumerable<SimulationDescriptor> GetSpecialDescriptors();
}
