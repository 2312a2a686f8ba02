using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that gave up one of its star systems.
/// </summary>
public class EventSystemDecolonized : EmpireEvent
{
	public EventSystemDecolonized(Empire empire, ColonizedStarSystem colonizedStarSystem)
		: base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
