using Cyrotor.Unity.Event;

/// <summary>
/// A colonized star system changed hands through a diplomatic exchange.
/// </summary>
public class EventSystemExchange : EmpireEvent
{
	public EventSystemExchange(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
