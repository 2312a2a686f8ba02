/*
 * Pairs a PhaseIndex read from XML with a list of simulation descriptor references. Reading
 * Descriptors resolves those references through the shared helper each time, and GetDescriptors
 * yields the results in order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Simulation;

public class EncounterFlotillaSpawnParametersDefinition : IDescriptorEffectProvider
{
	#region Static Fields

	static private Cyrotor.StaticString descriptorsApplicationClass = new Cyrotor.StaticString("ClassFlotilla");

	#endregion

	#region Fields

	private SimulationDescriptor[] descriptors;

	#endregion

	#region Constructors and Finalizer

	public EncounterFlotillaSpawnParametersDefinition()
	{
	}

	#endregion

	#region Properties

	[XmlAttribute("PhaseIndex")]
	public int PhaseIndex { get; private set; }

	public StaticString DefaultClass
	{
		get { return descriptorsApplicationClass; }
	}

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// The descriptors field goes to the helper by reference so the helper can hold the
			// resolved array in it.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }
	#endregion

	#region Methods

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			yield return this.Descriptors[i];
		}
	}

	#endregion
}
