/*
 * Base for empire events about one contextual diplomatic exchange.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnContextualDiplomaticExchange : EmpireEvent
{
    public EventOnContextualDiplomaticExchange(Cyrotor.Unity.Game.Empire empire, ContextualDiplomaticExchange exchange) : base(empire)
    {
        this.Exchange = exchange;
    }

    public ContextualDiplomaticExchange Exchange { get; private set; }
}
