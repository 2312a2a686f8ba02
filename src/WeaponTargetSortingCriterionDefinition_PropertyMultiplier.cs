/*
 * Target-sorting criterion whose score is the base Score multiplied by a simulation property of
 * the target, read through the target's prerequisite context. The score is 0 when the target has
 * no simulation object or no property is named.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A sorting criterion whose score is the base score times a simulation property of the target.
/// </summary>
[XmlType("TargetSortingCriterion_PropertyMultiplier")]
public class WeaponTargetSortingCriterionDefinition_PropertyMultiplier : WeaponTargetSortingCriterionDefinition
{
	[XmlIgnore]
	public StaticString PropertyName { get; private set; }

	[XmlAttribute(Type = typeof(string), AttributeName = "Property")]
	public string XmlSerializablePropertyName
	{
		get { return this.PropertyName; }
		private set { this.PropertyName = value; }
	}

	protected override float ComputeScore(IBattleSimulationTarget target)
	{
		SimulationObject simulationObject = target.PrerequisiteContext != null ? target.PrerequisiteContext.SimulationObject : null;
		if (simulationObject == null || StaticString.IsNullOrEmpty(this.PropertyName))
		{
			return 0f;
		}

		// Example: a Score of 2 with the property at 15 gives 30.
		return this.Score * simulationObject.GetPropertyValue(this.PropertyName);
	}
}
