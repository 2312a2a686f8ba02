using Cyrotor.Unity.Event;

/// <summary>
/// A contextual diplomatic exchange moved on; the empire now has the choice.
/// </summary>
public class EventContextualDiplomaticExchangeUpdated : EmpireEvent
{
	public EventContextualDiplomaticExchangeUpdated(Empire empire, ContextualDiplomaticExchange exchange) : base(empire)
	{
		this.Exchange = exchange;
	}

	public ContextualDiplomaticExchange Exchange { get; private set; }
}
