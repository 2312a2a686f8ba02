/*
 * Collects star systems whose construction queue became empty into one stackable notification.
 * Each successful Bind appends the event's star system GUID, records the empire and marks the
 * window dirty. IsRelated accepts every event. Clear empties the collected list. The GUID list and
 * the empire GUID are serialized as elements.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Serialization;
using Prophet;

public class NotificationConstructionQueueEmpty : GuiNotification, IStackableNotification
{
    public List<GameEntityGUID> StarSystemGUIDs = new List<GameEntityGUID>();

    public NotificationConstructionQueueEmpty()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<ConstructionQueueEmptyNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public GameEntityGUID EmpireGUID { get; private set; }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        var constructionQueueEndedEventEmpty = gameEvent as EventConstructionQueueEmpty;
        {
            if (constructionQueueEndedEventEmpty == null)
            {
                Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
                return false;
            }
        }

        Game.AssertNotNull(this.StarSystemGUIDs);
        // Overwritten on every bind with the latest event's empire.
        this.EmpireGUID = (constructionQueueEndedEventEmpty.Empire as Empire).GUID;

        // No duplicate check: the same star system can be listed more than once.
        this.StarSystemGUIDs.Add(constructionQueueEndedEventEmpty.ColonizedStarSystem.GUID);

        // Marks the window dirty so it redraws with the grown list.
        this.NotificationWindow.Dirty = true;
        return true;
    }

    public bool IsRelated(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        // Always true, so any event offered for stacking is treated as related.
        return true;
    }

    public void Clear()
    {
        this.StarSystemGUIDs.Clear();
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The list is stored under "StarSystemGUIDs", with each entry named "StarSystemGUID".
        this.StarSystemGUIDs = serializer.SerializeElement<GameEntityGUID>("StarSystemGUIDs", this.StarSystemGUIDs, "StarSystemGUID");
        this.EmpireGUID = serializer.SerializeElement<GameEntityGUID>("EmpireGUID", this.EmpireGUID);
    }
}
