/*
 * Notification for a lost ghost planet at a game node; it adds no data, and binding only checks
 * that the event is of the matching type, logging an error when it is not.
 */
using Cyrotor.Unity.Event;

public class NotificationGhostPlanetLost : NotificationOnGameNode
{
    public NotificationGhostPlanetLost()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventGhostPlanetLost eventGhostPlanetLost = gameEvent as EventGhostPlanetLost;
        if (eventGhostPlanetLost == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        return true;
    }
}
