using Cyrotor.Unity.Event;

/// <summary>
/// The traitor populations of a system of the empire were removed.
/// </summary>
public class EventTraitorPopulationRemovalSuccessful : EmpireEvent
{
	public EventTraitorPopulationRemovalSuccessful(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
