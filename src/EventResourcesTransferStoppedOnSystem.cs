/// <summary>
/// Transfer-stopped event on a system; all data and the definition lookup come from the base class.
/// </summary>
public class EventResourcesTransferStoppedOnSystem : EventResourcesTransferOnSystem
{
	public EventResourcesTransferStoppedOnSystem(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem, string notificationEventName, string populationEventName) : base(empire, instigator, colonizedStarSystem, notificationEventName, populationEventName)
	{
	}
}
