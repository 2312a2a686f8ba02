using Cyrotor.Unity.Event;

/// <summary>
/// A contextual diplomatic exchange was opened with the empire.
/// </summary>
public class EventContextualDiplomaticExchangeStarted : EmpireEvent
{
	public EventContextualDiplomaticExchangeStarted(Empire empire, ContextualDiplomaticExchange exchange) : base(empire)
	{
		this.Exchange = exchange;
	}

	public ContextualDiplomaticExchange Exchange { get; private set; }
}
