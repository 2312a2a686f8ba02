/*
 * Presents the battle report for one empire's side of an encounter and lets that player accept or
 * decline a replay. Bind validates the event and records the empire, and it rejects simple
 * encounters. It makes the group holding the event's empire the left side and the other of groups
 * 0 and 1 the right side. It then snapshots the injured state of that side's main heroes and
 * starts a replay timer when the encounter sets a time limit. The Encounter setter moves the
 * replay-timer subscription to the new encounter. When that timer fires for the local player's
 * empire while a replay is still possible, RefuseReplay posts the acknowledgement order.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Serialization;
using UnityEngine;

public class NotificationBattleReport : GuiNotification
{
    /// <summary>
    /// Backing field for Encounter; assign through the property so the timer handler is moved with
    /// it.
    /// </summary>
    private Encounter encounter;
    /// <summary>
    /// Empire the event was raised for; compared with the encounter's ReplayEmpire and with
    /// Gui.PlayerEmpire.
    /// </summary>
    private Empire empire;

    public NotificationBattleReport()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<BattleReportNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    /// <summary>
    /// Returns true, so nothing here is saved and the fields below are only rebuilt by Bind.
    /// </summary>
    public override bool SkipSerialization
    {
        get { return true; }
    }

    public override bool HasLocation
    {
        get { return this.Encounter != null; }
    }

    public override bool HardEndTurnBlocker
    {
        // Blocks the end of turn only while a replay is possible for this empire and time remains;
        // GetReplayTimeLeftRatio returns 0 for an unlimited replay, so an unlimited replay never
        // blocks.
        get { return this.Encounter != null && this.Encounter.CanBeReplayed && this.Encounter.ReplayEmpire == empire && GetReplayTimeLeftRatio() > 0; }
    }

    public Encounter Encounter
    {
        get { return this.encounter; }
        private set
        {
            // Unsubscribe from the previous encounter first, otherwise its timer would still call
            // RefuseReplay on this notification.
            if (this.encounter != null)
            {
                this.encounter.BattleReplayTimerFinished -= Encounter_BattleReplayTimerFinished;
            }
            this.encounter = value;
            if (this.encounter != null)
            {
                this.encounter.BattleReplayTimerFinished += Encounter_BattleReplayTimerFinished;
            }
        }
    }

    public Dictionary<GameEntityGUID, bool> ExpandToggleStatesByReinforcements = new Dictionary<GameEntityGUID, bool>();
    /// <summary>
    /// Hero GUID mapped to whether that hero was injured when Bind ran; Dictionary.Add throws if
    /// the same hero GUID is added twice.
    /// </summary>
    public Dictionary<GameEntityGUID, bool> MainHeroesAndInjuredState = new Dictionary<GameEntityGUID, bool>();

    public int LeftEmpireGroupIndex { get; private set; }
    public int RightEmpireGroupIndex { get; private set; }

    public bool IsReplayTimeLimited { get; protected set; }
    public float ReplayTimerDuration { get; protected set; }
    public double ReplayTimerStart { get; protected set; }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        var eventBattleReport = gameEvent as EventBattleReport;
        if (eventBattleReport == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
            return false;
        }

        // Recorded before the simple-encounter check, so it is set even when Bind returns false
        // there.
        this.empire = (Empire)eventBattleReport.Empire;

        // Skip simple clash event for now.
        if (eventBattleReport.Encounter.IsSimpleEncounter)
        {
            // Returning false leaves Encounter unset, so no timer handler is attached for simple
            // encounters.
            return false;
        }

        this.Encounter = eventBattleReport.Encounter;
        if (eventBattleReport.Encounter.Groups.Length < 2)
        {
            Gui.LogError("Trying to bind a NotificationBattleReport with less than 2 groups.");
            return false;
        }

        var eventEmpire = gameEvent as Cyrotor.Unity.Event.EmpireEvent;

        // Index of the group containing the event's empire; -1 means that empire belongs to no
        // group.
        this.LeftEmpireGroupIndex = eventBattleReport.Encounter.GetGroupIndexByEmpireIndex(eventEmpire.Empire.Index);
        if (this.LeftEmpireGroupIndex == -1)
        {
            Gui.LogWarning("Trying to bind a NotificationBattleReport for a player that is not directly involved.");
            return false;
        }

        // Only groups 0 and 1 are paired: left 0 gives right 1, and any other left index gives
        // right 0.
        this.RightEmpireGroupIndex = this.LeftEmpireGroupIndex == 0 ? 1 : 0;

        // Store the initial state of the heroes.
        var leftGroup = eventBattleReport.Encounter.Groups[this.LeftEmpireGroupIndex];
        for (var i = 0; i < leftGroup.Contenders.Count; i++)
        {
            var contender = leftGroup.Contenders[i];
            // Only contenders of the group leader's own empire are scanned, so allied contenders'
            // heroes are not recorded.
            if (contender.Empire.Index == leftGroup.Leader.Empire.Index)
            {
                for (var j = 0; j < contender.Garrisons.Length; j++)
                {
                    // Reinforcement garrisons and garrisons without a hero are skipped.
                    if (!contender.Garrisons[j].Reinforcement && contender.Garrisons[j].Hero != null)
                    {
                        this.MainHeroesAndInjuredState.Add(contender.Garrisons[j].Hero.GUID, contender.Garrisons[j].Hero.IsInjured());
                    }
                }
            }
        }

        // ReplayTimeLimit is treated as an absolute game time: with a limit of 130 and Game.Time
        // 100 the duration becomes 30.
        this.IsReplayTimeLimited = this.Encounter.ReplayTimeLimit > 0;
        if (this.IsReplayTimeLimited)
        {
            this.ReplayTimerStart = Game.Time;
            this.ReplayTimerDuration = (float)(this.Encounter.ReplayTimeLimit - this.ReplayTimerStart);
        }

        return true;
    }

    public override string GetTitle()
    {
        if (this.Encounter == null)
        {
            return "Unknown encounter";
        }

        // Fallback titles keep the list readable when the encounter data is incomplete.
        if (this.Encounter.Groups.Length < 2 || this.Encounter.Groups[0].Leader == null || this.Encounter.Groups[1].Leader == null)
        {
            return "Inconsistent groups in encounter " + this.Encounter.GUID;
        }

        GameNode orbit = this.Encounter.Orbit;
        if (orbit == null)
        {
            return "Unknown star system in encounter " + this.Encounter.GUID;
        }

        // Shadows the field; it holds the opposing leader's displayed empire, and the last
        // matching Attacker or Defender group wins.
        Empire empire = null;
        EncounterGarrison mainGarrison = null;
        for (var i = 0; i < this.Encounter.Groups.Length; i++)
        {
            if (this.Encounter.Groups[i].Role == EncounterGroupRole.Attacker || this.Encounter.Groups[i].Role == EncounterGroupRole.Defender)
            {
                if (this.Encounter.Groups[i].Leader.Empire != Gui.PlayerEmpire)
                {
                    empire = this.Encounter.Groups[i].Leader.DisplayedEmpire;
                    mainGarrison = this.Encounter.Groups[i].GetMainGarrison();
                }
            }
        }
        // mainGarrison stays null when no Attacker or Defender group is led by another empire.
        if (mainGarrison == null)
        {
            return "Unknown opponent in encounter " + this.Encounter.GUID;
        }
        GuiEmpire guiEmpire = new GuiEmpire(empire);
        // The localized title receives the opponent's leader and faction for its main garrison,
        // then the highlighted star system name.
        return Gui.Localize(this.guiElement.Title, guiEmpire.GetLeaderAndFaction(mainGarrison.GarrisonGUID, Gui.PlayerEmpire, false, true), Gui.HighlightText(orbit.LocalizedName));
    }

    public override string GetDescription()
    {
        return base.GetDescription();
    }

    public override void ShowLocation()
    {
        if (this.Encounter != null)
        {
            var e = this.Encounter;

            // The galaxy view only moves to the orbit when the encounter has at least two groups.
            if (e != null && e.Groups.Length >= 2)
            {
                Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel((Vector3)e.Orbit.GalaxyPosition);
            }
        }
    }

    /// <summary>
    /// Posts the replay order through the active player controller and hides the notification at
    /// once; OnOrderProcessed dismisses it later if it is dismissible.
    /// </summary>
    public void AcceptReplay()
    {
        var order = new OrderReplayEncounter(this.Encounter.GUID);
        Gui.GetActivePlayerController().PostOrder(order, OnOrderProcessed);
        Gui.GuiNotificationService.ToggleGuiNotification(this, false);
    }

    /// <summary>
    /// Declines the replay by moving this empire's contender to ReportAknowledged.
    /// </summary>
    public void RefuseReplay()
    {
        var contender = this.Encounter.GetContenderByEmpireIndex(empire.Index);
        Gui.AssertNotNull(contender);
        // Relies on the state enum's ordering: a contender already at or past ReportAknowledged
        // needs no new order.
        if (contender.State >= EncounterContenderState.ReportAknowledged)
        {
            return;
        }

        OrderSetEncounterContendersState orderSetEncounterContendersState = new OrderSetEncounterContendersState(this.Encounter.GUID, contender.Group.Index, contender.Empire.Index, EncounterContenderState.ReportAknowledged);
        // Posted through the contender empire's server controller rather than the active player
        // controller used by AcceptReplay.
        contender.Empire.PlayerControllers.Server.PostOrder(orderSetEncounterContendersState);
    }

    /// <summary>
    /// Goes from 1 at bind time down to 0 when the duration has elapsed and below 0 afterwards;
    /// with a duration of 30 and 15 seconds elapsed it returns 0.5.
    /// </summary>
    public float GetReplayTimeLeftRatio()
    {
        if (this.IsReplayTimeLimited && this.ReplayTimerDuration > 0)
        {
            return 1 - (float)(Game.Time - this.ReplayTimerStart) / this.ReplayTimerDuration;
        }
        else
        {
            // Unlimited replays and non-positive durations report 0.
            return 0f;
        }
    }

    private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
    {
        if (base.IsDismissible)
        {
            base.Dismiss();
        }
    }

    private void Encounter_BattleReplayTimerFinished(object sender, EventArgs e)
    {
        // Every client's notification receives the timer event; only the one bound to the local
        // player's empire responds.
        if (Gui.PlayerEmpire != this.empire)
        {
            return;
        }

        // No refusal is sent once the encounter can no longer be replayed.
        if (!this.Encounter.CanBeReplayed)
        {
            return;
        }

        this.RefuseReplay();
    }
}
