// The game's panel reporting one side (encounter group) of a finished battle.
using System.Collections.Generic;

public class BattleGroupReportPanel : GuiPanel
{
	/// <summary>
	/// Garrisons of the group's leader that are not reinforcements, rebuilt on each Bind and
	/// emptied on Unbind.
	/// </summary>
	protected List<GuiBattleGarrison> mainGuiBattleGarrisons = new List<GuiBattleGarrison>();

	public EncounterGroup EncounterGroup { get; private set; }

	public Empire OtherEmpire { get; private set; }

	public virtual void Bind(EncounterGroup encounterGroup, Empire otherEmpire)
	{
		this.EncounterGroup = encounterGroup;
		this.OtherEmpire = otherEmpire;
		// Cleared before filling so that a rebind does not keep the previous group's garrisons; a
		// null group or leader leaves the list empty.
		this.mainGuiBattleGarrisons.Clear();
		if (encounterGroup != null && encounterGroup.Leader != null)
		{
			EncounterGarrison[] garrisons = encounterGroup.Leader.Garrisons;
			for (int i = 0; i < garrisons.Length; i++)
			{
				if (!garrisons[i].Reinforcement)
				{
					// Each entry takes the group's status and retreat state as they are at bind
					// time.
					this.mainGuiBattleGarrisons.Add(new GuiBattleGarrison(garrisons[i], encounterGroup.Status, true, encounterGroup.HasRetreated()));
				}
			}
		}
	}

	public virtual void Unbind()
	{
		this.mainGuiBattleGarrisons.Clear();
		this.EncounterGroup = null;
		this.OtherEmpire = null;
	}
}
