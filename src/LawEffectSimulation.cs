using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A law effect that gives simulation descriptors to the empire while the law is active.
/// </summary>
public class LawEffectSimulation : LawEffect, IDescriptorEffectProvider
{
	public LawEffectSimulation()
	{
		this.SimulationDescriptors = new SimulationDescriptor[0];
	}

	public StaticString DefaultClass { get; set; }

	public SimulationDescriptor[] SimulationDescriptors { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.SimulationDescriptors;
	}
}
