/*
 * Data table entry read from XML that pairs simulation descriptor references with prerequisites
 * for a ship's construction. Prerequisites returns the array as deserialized, and GetDescriptors
 * resolves the references into descriptors through the private array.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Descriptors given to a newly built ship when the system that built it meets the prerequisites.
/// </summary>
public class ShipConditionalConstructionEffectDefinition : DatatableElement, IPrerequisiteProvider
{
	private SimulationDescriptor[] descriptors;

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

	/// <summary>
	/// Each of the three element names deserializes into its own Prerequisite subtype in the same
	/// array.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	/// <summary>
	/// Runs only when enumerated: the private array is passed by ref to the resolving helper, and a
	/// null result yields an empty sequence.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		SimulationDescriptor[] values = SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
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
