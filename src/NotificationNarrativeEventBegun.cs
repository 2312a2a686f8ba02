/*
 * Notification for a narrative quest that has just begun, tracking the quest's choice state so it
 * cannot be dismissed while a choice is pending. Bind takes the quest and empire from an
 * EventNarrativeEventBegun and drops hidden quests. It then reads whether the first step offers a
 * choice and whether the quest is triggered in a multi context, and stamps the current turn. These
 * flags and the choice state are persisted as attributes.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;

public class NotificationNarrativeEventBegun : NotificationQuest
{
    /// <summary>
    /// Bind sets NotChosen; only Chosen makes a choice notification dismissible, and ChoiceSelected
    /// does not.
    /// </summary>
    public enum ChoiceProcessingState
    {
        NotChosen,
        ChoiceSelected,
        Chosen
    }

    public NotificationNarrativeEventBegun.ChoiceProcessingState ChoiceState { get; set; }

    public bool HasChoice { get; private set; }

    public bool IsMulti { get; private set; }

    public override bool IsDismissible
    {
        get
        {
            // The notification stays pinned only while it has a choice, is not multi, is not
            // Chosen, cannot be force-dismissed and has auto-dismiss turns left; e.g. HasChoice
            // true, IsMulti false, NotChosen and TurnsBeforeAutoDismiss 2 give false.
            return CanForceDismiss || !HasChoice || IsMulti || ChoiceState == NotificationNarrativeEventBegun.ChoiceProcessingState.Chosen || TurnsBeforeAutoDismiss <= 0;
        }
    }

    public int TurnWhenReceived { get; private set; }

    public NotificationNarrativeEventBegun()
    {
        NotificationWindow = Gui.GuiService.GetWindow<NarrativeEventBegunNotificationWindow>(true);
        Gui.AssertNotNull(NotificationWindow);
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventNarrativeEventBegun eventNarrativeEventBegun = gameEvent as EventNarrativeEventBegun;
        Quest quest = null;
        Empire empire = null;
        if (eventNarrativeEventBegun != null)
        {
            quest = eventNarrativeEventBegun.Quest;
            empire = (eventNarrativeEventBegun.Empire as Empire);
        }
        Gui.AssertNotNull(quest);
        Gui.AssertNotNull(empire);
        // Hidden quests produce no notification; returning false after the base bind rejects this
        // one.
        if (quest.QuestDefinition.Hidden)
        {
            return false;
        }
        Quest = quest;
        Empire = empire;
        Gui.Assert(Quest.ReadOnlySteps != null && Quest.ReadOnlySteps.Count > 0);
        // Only the first step decides HasChoice; the assertion above is the precondition that at
        // least one step exists.
        QuestStep questStep = Quest.ReadOnlySteps[0];
        HasChoice = questStep.HasChoice();
        IsMulti = (Quest.QuestDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Multi);
        ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.NotChosen;
        IEndTurnService service = Services.GetService<IEndTurnService>();
        Gui.AssertNotNull(service);
        TurnWhenReceived = service.Turn;
        return true;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        ChoiceState = serializer.SerializeAttribute<NotificationNarrativeEventBegun.ChoiceProcessingState>("ChoiceState", ChoiceState);
        HasChoice = serializer.SerializeAttribute<bool>("HasChoice", HasChoice);
        // IsMulti is stored under the key IsVote, so that key must stay as it is for previously
        // written data to load.
        IsMulti = serializer.SerializeAttribute<bool>("IsVote", IsMulti);
        TurnWhenReceived = serializer.SerializeAttribute<int>("TurnWhenReceived", TurnWhenReceived);
    }
}
