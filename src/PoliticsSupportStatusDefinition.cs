/*
 * Turns a support status's XML descriptor references into simulation descriptors, resolving them
 * once into a cached array and handing them out one at a time.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A support status of a senator; its descriptors set the SupportLevel it stands for.
/// </summary>
public class PoliticsSupportStatusDefinition : DatatableElement
{
	private SimulationDescriptor[] descriptors;

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// This runs on the first MoveNext, not when GetDescriptors is called; the ref field keeps
		// the resolved array between calls.
		SimulationDescriptor[] values = SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
		// A null result yields an empty sequence.
		if (values == null)
		{
			yield break;
		}

		for (int i = 0; i < values.Length; i++)
		{
			yield return values[i];
		}
	}
}
