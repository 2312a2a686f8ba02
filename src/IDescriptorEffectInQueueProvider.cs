/*
 * Gives simulation descriptors that are in a queue, with a default class for them.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface IDescriptorEffectInQueueProvider
{
	StaticString DefaultClassInQueue { get; }

	IEnumerable<SimulationDescriptor> GetDescriptorsInQueue();
}
