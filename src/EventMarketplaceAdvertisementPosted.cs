/*
 * Game event that holds the marketplace advertisement that was posted, stored as passed.
 */
using Cyrotor.Unity.Event;

public class EventMarketplaceAdvertisementPosted : GameEvent
{

	public MarketplaceAdvertisement Advertisement { get; private set; }

	public EventMarketplaceAdvertisementPosted(MarketplaceAdvertisement advertisement)
	{
		Advertisement = advertisement;
	}

}
