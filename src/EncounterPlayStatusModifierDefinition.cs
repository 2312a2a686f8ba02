using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A modifier a battle play gives for a play status (e.g. when it counters the enemy's play): the
/// descriptors, the groups they apply to and the battle phase they start at.
/// </summary>
public class EncounterPlayStatusModifierDefinition
{
	private SimulationDescriptor[] descriptors;

	public EncounterPlayStatusModifierDefinition()
	{
		this.BattleActions = new BattleActionDefinition[0];
		this.StartPhaseIndex = -1;
		this.EndPhaseIndex = -1;
	}

	[Flags]
	public enum ApplicationScopeTags
	{
		None = 0,
		SameGroup = 1 << 0,
		OtherGroups = 1 << 1,
		AllGroups = SameGroup | OtherGroups
	}

	public EncounterPlayStatusTags StatusTags { get; set; }

	public ApplicationScopeTags ScopeTags { get; set; }

	/// <summary>
	/// The battle phase the modifier starts at; -1 starts it at every phase.
	/// </summary>
	public int StartPhaseIndex { get; set; }

	/// <summary>
	/// The battle phase after which the modifier ends; -1 keeps it to the end of the battle.
	/// </summary>
	public int EndPhaseIndex { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableDescriptorReferences { get; set; }

	public BattleActionDefinition[] BattleActions { get; set; }

	public bool MustBeStartedAtPhase(int phaseIndex)
	{
		return this.StartPhaseIndex < 0 || this.StartPhaseIndex == phaseIndex;
	}

	public bool MustBeEndedAfterPhase(int phaseIndex)
	{
		return this.EndPhaseIndex >= 0 && phaseIndex >= this.EndPhaseIndex;
	}

	public IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		for (int index = 0; index < this.BattleActions.Length; index++)
		{
			if (this.BattleActions[index] != null)
			{
				yield return this.BattleActions[index];
			}
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int index = 0; index < this.Descriptors.Length; index++)
		{
			if (this.Descriptors[index] != null)
			{
				yield return this.Descriptors[index];
			}
		}
	}
}
