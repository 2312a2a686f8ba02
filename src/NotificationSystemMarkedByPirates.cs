/*
 * Notification on a game node for a system marked by pirates, shown in the information window.
 * Bind only checks that the event is an EventSystemMarkedByPirates, logging and failing otherwise.
 * The title and description use the base text as a format string, with the node's localized name
 * as the only argument.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationSystemMarkedByPirates : NotificationOnGameNode
{
    public NotificationSystemMarkedByPirates()
        : base()
    {
        NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventSystemMarkedByPirates eventSystemMarkedByPirates = gameEvent as EventSystemMarkedByPirates;
        if (eventSystemMarkedByPirates == null)
        {
            global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[2]
            {
                ((object)this).GetType().ToString(),
                ((object)gameEvent).GetType().ToString()
            });
            return false;
        }
        return true;
    }

    public override string GetTitle()
    {
        return global::Gui.Localize(base.GetTitle(), GameNode.LocalizedName);
    }

    public override string GetDescription()
    {
        return global::Gui.Localize(base.GetDescription(), GameNode.LocalizedName);
    }
}
