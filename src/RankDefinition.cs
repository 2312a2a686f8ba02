using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A rank a ship or system holds while its level lies in [MinimumLevel, MaximumLevel]; its
/// descriptors apply while it is held. A maximum below zero means no upper bound.
/// </summary>
public class RankDefinition : DatatableElement
{
	private SimulationDescriptor[] descriptors;

	public RankDefinition()
	{
		this.MaximumLevel = -1;
	}

	[XmlAttribute("MinimumLevel")]
	public int MinimumLevel { get; set; }

	[XmlAttribute("MaximumLevel")]
	public int MaximumLevel { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors) ?? new SimulationDescriptor[0];
	}

	public bool IsLevelValid(int level)
	{
		return level >= this.MinimumLevel && (this.MaximumLevel < 0 || level <= this.MaximumLevel);
	}
}
