using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A government an empire's senate can adopt; the anarchy government bridges two governments.
/// </summary>
public class GovernmentDefinition : ConstructibleElement
{
	public static readonly StaticString RequiredHappinessProperty = new StaticString("GovernmentRequiredHappiness");

	public GovernmentDefinition()
	{
		this.AnarchyDuration = 1f;
	}

	public bool Fixed { get; set; }

	public bool Hidden { get; set; }

	public float RequiredHappiness { get; set; }

	public float AnarchyDuration { get; set; }

	public StaticString AnarchyGovernmentName { get; set; }

	public GovernmentDefinition AnarchyGovernmentDefinition
	{
		get
		{
			IDatabase<GovernmentDefinition> database = Databases.GetDatabase<GovernmentDefinition>(false);
			GovernmentDefinition anarchy;
			if (database != null && !StaticString.IsNullOrEmpty(this.AnarchyGovernmentName) && database.TryGetValue(this.AnarchyGovernmentName, out anarchy))
			{
				return anarchy;
			}
			return null;
		}
	}

	/// <summary>
	/// The empire's own value of the requirement when it has one, else the definition's.
	/// </summary>
	public float GetRequiredHappiness(Empire empire)
	{
		if (empire != null && empire.HasProperty(GovernmentDefinition.RequiredHappinessProperty))
		{
			return empire.GetPropertyValue(GovernmentDefinition.RequiredHappinessProperty);
		}
		return this.RequiredHappiness;
	}

	/// <summary>
	/// How many turns this anarchy lasts before the next government starts.
	/// </summary>
	public float ComputeDuration(Senate senate, GovernmentDefinition nextGovernment)
	{
		return this.AnarchyDuration;
	}

	public static class Tag
	{
		public static readonly StaticString Anarchy = new StaticString("GovernmentAnarchy");

		public static readonly StaticString FailureFixed = new StaticString("GovernmentFailureFixed");
	}
}
