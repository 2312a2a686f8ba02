using System.Collections.Generic;
using System.Xml.Serialization;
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

	private PoliticsDefinition politics;

	public LawDefinition()
	{
		this.LawEffects = new LawEffect[0];
		this.BattleActionNames = new StaticString[0];
	}

	/// <summary>
	/// The politics the law belongs to, named in the data and found in its database.
	/// </summary>
	[XmlIgnore]
	public PoliticsDefinition Politics
	{
		get
		{
			if (this.politics == null && !string.IsNullOrEmpty(this.PoliticsName))
			{
				IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
				if (database != null)
				{
					database.TryGetValue(this.PoliticsName, out this.politics);
				}
			}
			return this.politics;
		}
		set
		{
			this.politics = value;
		}
	}

	[XmlAttribute("Politics")]
	public string PoliticsName { get; set; }

	[XmlElement(Type = typeof(LawEffectSimulation), ElementName = "LawEffectSimulation")]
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
