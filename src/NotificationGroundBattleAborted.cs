/*
 * Notification for an aborted ground battle at a game node; binding carries no event data and only
 * checks the event type, logging an error on mismatch.
 */
using Cyrotor.Unity.Event;

public class NotificationGroundBattleAborted : NotificationOnGameNode
{
    public NotificationGroundBattleAborted()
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
        EventGroundBattleAborted eventGroundBattleAborted = gameEvent as EventGroundBattleAborted;
        if (eventGroundBattleAborted == null)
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
