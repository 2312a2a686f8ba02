using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// How an entity gains levels: the descriptors that compute the experience needed, and the highest
/// level it may reach (none when below zero).
/// </summary>
public class LevelUpRuleDefinition : DatatableElement
{
	private SimulationDescriptor[] descriptors;

	public LevelUpRuleDefinition()
	{
		this.MaximumLevel = -1;
	}

	[XmlAttribute("MaximumLevel")]
	public int MaximumLevel { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors) ?? new SimulationDescriptor[0];
	}

	public bool CanLevelUp(int currentLevel)
	{
		return this.MaximumLevel < 0 || currentLevel < this.MaximumLevel;
	}
}
