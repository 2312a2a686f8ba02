using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// One named criterion a weapon uses to score a battle target: a base score, and named modifier values
/// other weapons of the same attacker may look up (see IWeaponTargetSortingCriterionHolder).
/// </summary>
[XmlType("TargetSortingCriterion")]
public class WeaponTargetSortingCriterionDefinition
{
	private Dictionary<StaticString, float> modifierValues = new Dictionary<StaticString, float>();

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute(Type = typeof(string), AttributeName = "Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		private set { this.Name = value; }
	}

	[XmlAttribute(AttributeName = "Score")]
	public float Score { get; private set; }

	[XmlElement(ElementName = "Modifier")]
	public WeaponTargetSortingCriterionDefinition.ModifierValue[] Modifiers { get; private set; }

	public void BuildValueScores()
	{
		this.modifierValues.Clear();
		if (this.Modifiers == null)
		{
			return;
		}

		for (int i = 0; i < this.Modifiers.Length; i++)
		{
			this.modifierValues[this.Modifiers[i].Name] = this.Modifiers[i].Value;
		}
	}

	public float GetModifierValue(StaticString scoreModifierName)
	{
		float value;
		return this.modifierValues.TryGetValue(scoreModifierName, out value) ? value : 0f;
	}

	public virtual bool IsTargetValid(IBattleSimulationTarget target)
	{
		return target != null;
	}

	/// <summary>
	/// The criterion's score on the target, plus what each holder adds for this criterion under the name "Score".
	/// </summary>
	public float GetTargetScore(IBattleSimulationTarget target, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers, StringBuilder debugBuilder)
	{
		float score = this.ComputeScore(target);
		if (sortingCriterionMultipliers != null)
		{
			for (int i = 0; i < sortingCriterionMultipliers.Count; i++)
			{
				score += sortingCriterionMultipliers[i].GetTargetSortingCriterionModifierValue(this.Name, WeaponTargetSortingCriterionDefinition.ScoreModifierName);
			}
		}

		if (debugBuilder != null)
		{
			debugBuilder.AppendLine(string.Format("{0}: {1}", this.Name, score));
		}

		return score;
	}

	protected virtual float ComputeScore(IBattleSimulationTarget target)
	{
		return this.Score;
	}

	public static readonly StaticString ScoreModifierName = new StaticString("Score");

	public class ModifierValue
	{
		[XmlAttribute(AttributeName = "Name")]
		public string Name { get; set; }

		[XmlAttribute(AttributeName = "Value")]
		public float Value { get; set; }
	}
}
