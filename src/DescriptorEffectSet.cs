using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A titled group of descriptors shown together in an effects panel (e.g. a skill's effects on
/// the hero, on the senate, on ships), with the class they apply to.
/// </summary>
public class DescriptorEffectSet : IDescriptorEffectProvider
{
	private readonly List<SimulationDescriptor> descriptors;

	public DescriptorEffectSet(StaticString title, StaticString defaultClass, IEnumerable<SimulationDescriptor> descriptors)
	{
		this.Title = title;
		this.DefaultClass = defaultClass;
		this.descriptors = (descriptors != null) ? new List<SimulationDescriptor>(descriptors) : new List<SimulationDescriptor>();
	}

	public StaticString Title { get; private set; }

	public StaticString DefaultClass { get; private set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.descriptors;
	}
}
