/*
 * Notifies, in the fleet event window, that a fleet finished automatic exploration; beyond the
 * base binding it only checks the event type and keeps no state of its own.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationFleetFinishedAutoExplore : NotificationOnFleet
{
    #region Constructors

    public NotificationFleetFinishedAutoExplore()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<EventOnFleetNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
        // A base-class call made at construction, before any event is bound.
        this.AddLifeIfTurnIsPending();
    }
    #endregion

    #region GuiNotification implementation

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        // Only the type is checked, because the fleet itself is handled by the base Bind.
        EventFleetFinishedAutoExplore finishedAutoExploreEvent = gameEvent as EventFleetFinishedAutoExplore;
        if (finishedAutoExploreEvent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }
        else
        {
            return true;
        }
    }
    #endregion
}
