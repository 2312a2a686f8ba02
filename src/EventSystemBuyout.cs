using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that bought a star system.
/// </summary>
public class EventSystemBuyout : EmpireEvent
{
	public EventSystemBuyout(Empire empire, ColonizedStarSystem colonizedStarSystem)
		: base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
