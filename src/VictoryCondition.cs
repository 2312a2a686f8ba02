using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// An empire's standing on one victory condition: whether it achieved it, its rank among the
/// empires, and the progress and score the victory manager measured.
/// </summary>
public class VictoryCondition : ISerializable, IComparable<VictoryCondition>
{
	private VictoryConditionDefinition definition;

	public VictoryCondition(StaticString victoryConditionDefinitionName)
	{
		this.VictoryConditionDefinitionName = victoryConditionDefinitionName;
	}

	// For serialization
	public VictoryCondition()
	{
	}

	public StaticString VictoryConditionDefinitionName { get; private set; }

	/// <summary>
	/// Null when no definition of that name is in the database.
	/// </summary>
	public VictoryConditionDefinition Definition
	{
		get
		{
			if (this.definition == null && !StaticString.IsNullOrEmpty(this.VictoryConditionDefinitionName))
			{
				IDatabase<VictoryConditionDefinition> database = Databases.GetDatabase<VictoryConditionDefinition>(false);
				if (database != null)
				{
					database.TryGetValue(this.VictoryConditionDefinitionName, out this.definition);
				}
			}

			return this.definition;
		}
	}

	public bool Achieved { get; private set; }

	public int Rank { get; set; }

	public bool ExAequo { get; set; }

	/// <summary>
	/// From 0 to 1.
	/// </summary>
	public float Progress { get; set; }

	public float Score { get; set; }

	public int DiscreteProgress { get; set; }

	public int DiscreteObjective { get; set; }

	/// <summary>
	/// Progress is measured for the empire's alliance rather than for the empire alone.
	/// </summary>
	public bool UseAllianceEvaluation { get; set; }

	public void Initialize()
	{
		this.definition = null;
		if (this.Definition == null)
		{
			Diagnostics.LogWarning("Victory condition '{0}' has no definition.", new object[]
			{
				this.VictoryConditionDefinitionName
			});
		}
	}

	public void Achieve()
	{
		this.Achieved = true;
		this.Progress = 1f;
	}

	/// <summary>
	/// Positive when this one ranks higher: more progress first, then a higher score.
	/// </summary>
	public int CompareTo(VictoryCondition other)
	{
		if (other == null)
		{
			return 1;
		}

		int result = this.Progress.CompareTo(other.Progress);
		if (result != 0)
		{
			return result;
		}

		return this.Score.CompareTo(other.Score);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		string name = (this.VictoryConditionDefinitionName == null) ? null : this.VictoryConditionDefinitionName.ToString();
		name = serializer.SerializeAttribute<string>("Name", name);
		this.VictoryConditionDefinitionName = (name == null) ? null : new StaticString(name);
		this.Achieved = serializer.SerializeAttribute<bool>("Achieved", this.Achieved);
		this.Rank = serializer.SerializeAttribute<int>("Rank", this.Rank);
		this.ExAequo = serializer.SerializeAttribute<bool>("ExAequo", this.ExAequo);
		this.Progress = serializer.SerializeAttribute<float>("Progress", this.Progress);
		this.Score = serializer.SerializeAttribute<float>("Score", this.Score);
		this.DiscreteProgress = serializer.SerializeAttribute<int>("DiscreteProgress", this.DiscreteProgress);
		this.DiscreteObjective = serializer.SerializeAttribute<int>("DiscreteObjective", this.DiscreteObjective);
		this.UseAllianceEvaluation = serializer.SerializeAttribute<bool>("UseAllianceEvaluation", this.UseAllianceEvaluation);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
