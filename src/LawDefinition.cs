using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A law an empire's senate can pass: the politics it belongs to, its effects, its duration and the
/// battle actions it grants while active. Upkeep comes from the descriptors of the upkeep type.
/// </summary>
public class LawDefinition : ConstructibleElement
{
	public static readonly StaticString LawUpkeepDescriptorType = new StaticString("LawUpkeep");

	public static readonly StaticString ReadOnlyDurationProperty = new StaticString("LawDuration");

	public LawDefinition()
	{
		this.LawEffects = new LawEffect[0];
		this.BattleActionNames = new StaticString[0];
	}

	public PoliticsDefinition Politics { get; set; }

	public LawEffect[] LawEffects { get; set; }

	public bool IsForced { get; set; }

	public int Duration { get; set; }

	public StaticString[] BattleActionNames { get; set; }

	/// <summary>
	/// The duration in turns for this empire: the empire's law duration property when it has one, else the
	/// definition's own.
	/// </summary>
	public int GetDuration(Empire empire)
	{
		if (empire != null && empire.HasProperty(LawDefinition.ReadOnlyDurationProperty))
		{
			return (int)empire.GetPropertyValue(LawDefinition.ReadOnlyDurationProperty);
		}
		return this.Duration;
	}

	public IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		IDatabase<BattleActionDefinition> database = Databases.GetDatabase<BattleActionDefinition>(false);
		if (database == null)
		{
			yield break;
		}
		foreach (StaticString battleActionName in this.BattleActionNames)
		{
			BattleActionDefinition battleActionDefinition;
			if (database.TryGetValue(battleActionName, out battleActionDefinition))
			{
				yield return battleActionDefinition;
			}
		}
	}
}
