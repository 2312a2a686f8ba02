using Cyrotor.Unity.Event;

/// <summary>
/// Removing the traitor populations of a system of the empire failed.
/// </summary>
public class EventTraitorPopulationRemovalFailed : EmpireEvent
{
	public EventTraitorPopulationRemovalFailed(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
