using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A titled group of descriptors shown together in an effects panel (e.g. a skill's effects on
/// the hero, on the senate, on ships), with the class they apply to.
/// </summary>
public class DescriptorEffectSet : IDescriptorEffectProvider, IDescriptorEffectProviderExtended
{
	private readonly List<SimulationDescriptor> descriptors;

	public DescriptorEffectSet(StaticString title, StaticString defaultClass, IEnumerable<SimulationDescriptor> descriptors)
	{
		this.Title = title;
		this.DefaultClass = defaultClass;
		this.descriptors = (descriptors != null) ? new List<SimulationDescriptor>(descriptors) : new List<SimulationDescriptor>();
	}

	public DescriptorEffectSet(StaticString title, StaticString defaultClass, Tags ignoreContextTags, IEnumerable<SimulationDescriptor> descriptors) : this(title, defaultClass, descriptors)
	{
		this.IgnoreContextTags = ignoreContextTags;
	}

	public StaticString Title { get; private set; }

	// The context tags the effects panel leaves out (e.g. the class the set is about).
	public Tags IgnoreContextTags { get; private set; }

	public StaticString DefaultClass { get; private set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.descriptors;
	}
}
