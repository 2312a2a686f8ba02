using Cyrotor.Unity.Event;

/// <summary>
/// A contextual diplomatic exchange the empire took part in was cancelled.
/// </summary>
public class EventContextualDiplomaticExchangeCancelled : EmpireEvent
{
	public EventContextualDiplomaticExchangeCancelled(Empire empire, ContextualDiplomaticExchange exchange) : base(empire)
	{
		this.Exchange = exchange;
	}

	public ContextualDiplomaticExchange Exchange { get; private set; }
}
