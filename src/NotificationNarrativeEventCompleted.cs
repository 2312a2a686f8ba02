/*
 * Notification for a completed narrative quest, shown in its own window. Bind rejects events of
 * the wrong type, hidden quests and instant quests, then records the quest and the empire. The
 * title and the description both fill their single placeholder with the localized quest title.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationNarrativeEventCompleted : NotificationQuest
{
    public NotificationNarrativeEventCompleted()
    {
        NotificationWindow = Gui.GuiService.GetWindow<NarrativeEventCompletedNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        base.Bind(gameEvent);
        EventNarrativeEventCompleted eventNarrativeEventCompleted = gameEvent as EventNarrativeEventCompleted;
        if (eventNarrativeEventCompleted == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        if (eventNarrativeEventCompleted.Quest.QuestDefinition.Hidden)
        {
            return false;
        }
        // Instant quests are filtered out as well as hidden ones, so a quest flagged IsInstant
        // never gets a completion notice.
        if (eventNarrativeEventCompleted.Quest.QuestDefinition.IsInstant)
        {
            return false;
        }
        Quest = eventNarrativeEventCompleted.Quest;
        Empire = (eventNarrativeEventCompleted.Empire as Empire);
        Gui.AssertNotNull(Empire);
        return true;
    }

    public override string GetTitle()
    {
        // The base title key is a format string whose argument 0 is the quest title from
        // GetLocalizedQuestTitle; the description works the same way.
        return Gui.Localize(base.GetTitle(), new object[]
        {
            GetLocalizedQuestTitle()
        });
    }

    public override string GetDescription()
    {
        return Gui.Localize(base.GetDescription(), new object[]
        {
            GetLocalizedQuestTitle()
        });
    }
}
