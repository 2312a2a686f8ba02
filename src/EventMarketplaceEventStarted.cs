/*
 * Game event that holds the started marketplace event, stored as passed.
 */
using Cyrotor.Unity.Event;

public class EventMarketplaceEventStarted : GameEvent
{

	public MarketplaceEvent Event { get; private set; }

	public EventMarketplaceEventStarted(MarketplaceEvent marketplaceEvent)
	{
		Event = marketplaceEvent;
	}

}
