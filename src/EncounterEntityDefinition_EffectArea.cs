using System.Collections.Generic;

/// <summary>
/// An effect area an encounter arena holds: the entities it affects and the battle actions it
/// triggers on them.
/// </summary>
public class EncounterEntityDefinition_EffectArea : EncounterEntityDefinition, IBattleActionProvider
{
	public EncounterEntityDefinition_EffectArea()
	{
		this.BattleActions = new BattleActionDefinition[0];
	}

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.EffectArea;
		}
	}

	public EncounterEntityFilterDefinition EntityFilter { get; set; }

	public BattleActionDefinition[] BattleActions { get; set; }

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
}
