/*
 * Warns that a competitive quest is nearing its end, naming the currently leading empire and the
 * turns left. Bind accepts only EventCompetitiveQuestWarning, and only while
 * quest.IsParticipantActive is true. It stores the quest, the empire and the remaining turns. It
 * also records the empire index ranked first by GuiQuest. The turns and that index are serialized
 * so the description can be rebuilt without the event.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.Localization;
using Cyrotor.Serialization;

public class NotificationCompetitiveQuestWarning : NotificationQuest
{
    public NotificationCompetitiveQuestWarning()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public int RemainingTurns { get; set; }

    public int WinningEmpireIndex { get; set; }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        var eventCompetitiveQuestWarning = gameEvent as EventCompetitiveQuestWarning;
        // The assertion comes before the null check; if execution continues, the else branch below
        // logs and rejects the event.
        Gui.AssertNotNull(eventCompetitiveQuestWarning);

        Quest quest = null;
        Empire empire = null;

        if (eventCompetitiveQuestWarning != null)
        {
            quest = eventCompetitiveQuestWarning.Quest;
            empire = eventCompetitiveQuestWarning.Empire as Empire;
        }
        else
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
            return false;
        }

        Gui.AssertNotNull(quest);
        Gui.AssertNotNull(empire);

        // No warning is shown for a quest in which the participant is no longer active.
        if (!quest.IsParticipantActive)
        {
            return false;
        }

        this.Quest = quest;
        this.Empire = empire;
        this.RemainingTurns = eventCompetitiveQuestWarning.RemainingTurns;

        GuiQuest questGui = new GuiQuest(this.Quest);
        List<Cyrotor.Collections.Pair<int, int>> competitorsRanking = new List<Cyrotor.Collections.Pair<int, int>>();
        questGui.GetCompetitorsRankedList(competitorsRanking);
        // The first entry of the ranked list is taken as the winner, and its First value is an
        // empire index; the list must hold at least one competitor here.
        WinningEmpireIndex = competitorsRanking[0].First;

        return true;
    }

    public override string GetDescription()
    {
        // The GuiEmpire is resolved from the stored index each time the description is built; the
        // format receives leader and faction first, then the turn count.
        GuiEmpire ge = Gui.GuiWrapperProviderService.GetGuiEmpire(WinningEmpireIndex);
        return string.Format(
            Gui.Localize("%NotificationCompetitiveQuestWarningDescription"),
            ge.GetLeaderAndFaction(Gui.PlayerEmpire, false, true),
            RemainingTurns);
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
        // Both values are stored as attributes alongside the base data.
        this.WinningEmpireIndex = serializer.SerializeAttribute<int>("WinningEmpireIndex", this.WinningEmpireIndex);
    }
}
