using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A battle play (a card): its family, its costs, how it sets up each flotilla, the plays it
/// counters and the modifiers it gives against them.
/// </summary>
public class EncounterPlayDefinition : UnlockDatatableElement, IPrerequisiteProvider, ICostProvider
{
	public EncounterPlayDefinition()
	{
		this.BuyoutCostModifier = 0f;
		this.CostReductions = new CostReduction[0];
		this.CurrentStocks = new IStock[0];
		this.Flotillas = new EncounterFlotillaDefinition[0];
		this.ReinforcementFlotillas = new EncounterFlotillaDefinition[0];
		this.ReinforcementSpawnParameters = new EncounterFlotillaSpawnParametersDefinition[0];
		this.CounteredFamilies = new string[0];
		this.ModifiersAgainstEnemyPlay = new SimulationDescriptor[0];
		this.StatusModifiers = new EncounterPlayStatusModifierDefinition[0];
		this.Prerequisites = new Prerequisite[0];
	}

	public string FamilyName { get; set; }

	public float BuyoutCostModifier { get; set; }

	public CostReduction[] CostReductions { get; set; }

	public ICost[] Costs { get; set; }

	public IStock[] CurrentStocks { get; set; }

	public EncounterFlotillaDefinition[] Flotillas { get; set; }

	public EncounterFlotillaDefinition[] ReinforcementFlotillas { get; set; }

	/// <summary>
	/// Where and when reinforcements arrive; the group's setup picks one of them by index.
	/// </summary>
	public EncounterFlotillaSpawnParametersDefinition[] ReinforcementSpawnParameters { get; set; }

	/// <summary>
	/// The families of the plays this one counters.
	/// </summary>
	public string[] CounteredFamilies { get; set; }

	public SimulationDescriptor[] ModifiersAgainstEnemyPlay { get; set; }

	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	public EncounterPlayStatusModifierDefinition[] StatusModifiers { get; set; }

	public EncounterFlotillaSpawnParametersDefinition GetReinforcementSpawnParameters(int index)
	{
		if (this.ReinforcementSpawnParameters == null || index < 0 || index >= this.ReinforcementSpawnParameters.Length)
		{
			return null;
		}

		return this.ReinforcementSpawnParameters[index];
	}

	public IEnumerable<EncounterPlayStatusModifierDefinition> GetModifiersByStatus(EncounterPlayStatusTags status)
	{
		for (int index = 0; index < this.StatusModifiers.Length; index++)
		{
			if (this.StatusModifiers[index] != null && this.StatusModifiers[index].StatusTags == status)
			{
				yield return this.StatusModifiers[index];
			}
		}
	}

	/// <summary>
	/// Counter when this play counters the enemy's; Undefined otherwise (or with no enemy play).
	/// </summary>
	public EncounterPlayStatusTags ResolveStatusTags(EncounterPlayDefinition enemyPlayDefinition)
	{
		if (enemyPlayDefinition == null || string.IsNullOrEmpty(enemyPlayDefinition.FamilyName))
		{
			return EncounterPlayStatusTags.Undefined;
		}
		return (System.Array.IndexOf(this.CounteredFamilies, enemyPlayDefinition.FamilyName) >= 0) ? EncounterPlayStatusTags.Counter : EncounterPlayStatusTags.Undefined;
	}

	/// <summary>
	/// The modifiers this play would give against the enemy play (all of them when it is unknown).
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetEstimatedModifiersFromEnemyPlay(EncounterPlayDefinition enemyPlayDefinition)
	{
		if (enemyPlayDefinition != null && this.ResolveStatusTags(enemyPlayDefinition) != EncounterPlayStatusTags.Counter)
		{
			yield break;
		}
		for (int index = 0; index < this.ModifiersAgainstEnemyPlay.Length; index++)
		{
			if (this.ModifiersAgainstEnemyPlay[index] != null)
			{
				yield return this.ModifiersAgainstEnemyPlay[index];
			}
		}
	}

	public static class Tags
	{
		public const string Discard = "Discard";
	}
}
