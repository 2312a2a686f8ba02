/*
 * Game-node notification raised by EventNewForeignOutpostOnRootedNode. It is kept only when the
 * instigating empire differs from the receiving one, and it uses the information window.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;

public class NotificationNewForeignOutpostOnRootedNode : NotificationOnGameNode
{
    public NotificationNewForeignOutpostOnRootedNode()
    {
        NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventNewForeignOutpostOnRootedNode eventNewForeignOutpostOnRootedNode = gameEvent as EventNewForeignOutpostOnRootedNode;
        if (eventNewForeignOutpostOnRootedNode == null)
        {
            Gui.LogWarning("NotificationNewForeignOutpostOnRootedNode is expected to be bound to EventNewForeignOutpostOnRootedNode, not {0}", new object[]
            {
                gameEvent.GetType()
            });
            return false;
        }
        // Comparing empire indexes filters out an empire's own outposts: when the receiving empire
        // and the instigator share an index, e.g. both 3, no notification is made.
        if (eventNewForeignOutpostOnRootedNode.Empire.Index == eventNewForeignOutpostOnRootedNode.Instigator.Index)
        {
            return false;
        }
        return true;
    }
}
