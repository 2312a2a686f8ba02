/*
 * A law effect whose simulation descriptors are named by XML references. The SimulationDescriptors
 * getter resolves them through a shared helper that receives the private array by reference, so
 * the helper can keep its result there between calls. GetDescriptors simply returns that property.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A law effect that gives simulation descriptors to the empire while the law is active.
/// </summary>
public class LawEffectSimulation : LawEffect, IDescriptorEffectProvider
{
	/// <summary>
	/// Written only through the ref argument of the helper call below.
	/// </summary>
	private SimulationDescriptor[] simulationDescriptors;

	public StaticString DefaultClass { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.simulationDescriptors);
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.SimulationDescriptors;
	}
}
