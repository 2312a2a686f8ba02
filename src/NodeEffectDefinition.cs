/*
 * A data-table entry whose XML lists simulation descriptor references. The first read of
 * Descriptors resolves them into descriptor objects and caches them, and GetDescriptors exposes
 * that same array through the provider interface.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class NodeEffectDefinition : DatatableElement, IDescriptorEffectProvider
{
	public NodeEffectDefinition()
	{
	}

	[XmlIgnore]
	public StaticString DefaultClass
	{
		get
		{
			return Empire.SimulationObjectClass;
		}
	}

	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// Resolution happens at most once per instance while it yields a non-null array; later
			// reads return the cached array.
			if (this.descriptors == null)
			{
				SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.DescriptorReferences, ref this.descriptors);
			}
			return this.descriptors;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] DescriptorReferences { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Descriptors;
	}

	private SimulationDescriptor[] descriptors;
}
