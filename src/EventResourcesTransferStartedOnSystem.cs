/// <summary>
/// Transfer-started event on a system that reuses the base's caller-named definition lookup and
/// raising context unchanged.
/// </summary>
public class EventResourcesTransferStartedOnSystem : EventResourcesTransferOnSystem
{
	public EventResourcesTransferStartedOnSystem(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem, string notificationEventName, string populationEventName) : base(empire, instigator, colonizedStarSystem, notificationEventName, populationEventName)
	{
	}
}
