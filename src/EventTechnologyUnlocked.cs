using Cyrotor.Unity.Event;

/// <summary>
/// An empire unlocked a technology.
/// </summary>
public class EventTechnologyUnlocked : EmpireEvent
{
	public EventTechnologyUnlocked(Empire empire, TechnologyDefinition technologyDefinition) : base(empire)
	{
		this.TechnologyDefinition = technologyDefinition;
	}

	public TechnologyDefinition TechnologyDefinition { get; private set; }
}
