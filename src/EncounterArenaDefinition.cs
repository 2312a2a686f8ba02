using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// An encounter arena: one playbook per group slot, its obstacles and the spots where additional
/// entities can stand.
/// </summary>
public class EncounterArenaDefinition : DatatableElement, IPrerequisiteProvider
{
	public EncounterArenaDefinition()
	{
		this.Playbooks = new EncounterPlaybookDefinition[0];
		this.Obstacles = new List<EncounterObstacleDefinition>();
		this.AdditionalEntitySpots = new List<EncounterEntitySpotDefinition>();
	}

	public EncounterPlaybookDefinition[] Playbooks { get; set; }

	public List<EncounterObstacleDefinition> Obstacles { get; set; }

	public List<EncounterEntitySpotDefinition> AdditionalEntitySpots { get; set; }

	// What an orbit must satisfy for the arena to be picked there.
	public Prerequisite[] Prerequisites { get; set; }

	public int GetGroupsCount()
	{
		return this.Playbooks.Length;
	}

	public EncounterPlaybookDefinition GetPlaybookByGroupIndex(int groupIndex)
	{
		return (groupIndex >= 0 && groupIndex < this.Playbooks.Length) ? this.Playbooks[groupIndex] : null;
	}
}
