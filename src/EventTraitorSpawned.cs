using Cyrotor.Unity.Event;

/// <summary>
/// Traitor populations appeared in a star system; the instigator is the empire that holds the system.
/// </summary>
public class EventTraitorSpawned : EmpireEvent
{
	public EventTraitorSpawned(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, (colonizedStarSystem != null) ? colonizedStarSystem.Empire : null, null)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
