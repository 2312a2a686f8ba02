/// <summary>
/// Resource transfer event on a colonized system, with the empire also passed as instigator.
/// </summary>
public class EventResourcesTransferEndedOnFleet : EventOnResourcesTransfer
{
	public EventResourcesTransferEndedOnFleet(Empire empire, Fleet fleet, ColonizedStarSystem colonizedStarSystem, string notificationEventName) : base(empire, empire, colonizedStarSystem, notificationEventName)
	{
	}
}
