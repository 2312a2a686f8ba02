/*
 * Base for colonized system events about a resource transfer. It carries the name of the
 * notification event to show.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnResourcesTransfer : EventOnColonizedStarSystem
{
    public EventOnResourcesTransfer(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, ColonizedStarSystem colonizedStarSystem, string notificationEventName) : base(empire, instigator, colonizedStarSystem)
    {
        this.NotificationEventName = notificationEventName;
    }

    public string NotificationEventName { get; private set; }
}
