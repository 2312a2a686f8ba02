using Cyrotor.Unity.Event;

/// <summary>
/// The empire's star system is blockaded by another empire (the instigator).
/// </summary>
public class EventSystemBlockaded : EmpireEvent
{
	public EventSystemBlockaded(Empire empire, Empire blockadingEmpire, ColonizedStarSystem colonizedStarSystem) : base(empire, blockadingEmpire, null)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
