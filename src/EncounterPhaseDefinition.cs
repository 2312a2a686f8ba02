using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// One phase of a battle: how long it lasts, whether ships fight in it, and the descriptors every
/// entity carries during it.
/// </summary>
public class EncounterPhaseDefinition
{
	public EncounterPhaseDefinition()
	{
		this.Descriptors = new SimulationDescriptor[0];
	}

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors { get; set; }

	[XmlAttribute("Duration")]
	public double Duration { get; set; }

	[XmlAttribute("IsBattlePhase")]
	public bool IsBattlePhase { get; set; }

	public SimulationDescriptor[] GetDescriptors()
	{
		return this.Descriptors ?? new SimulationDescriptor[0];
	}
}
