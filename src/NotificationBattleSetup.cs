/*
 * Drives the pre-battle setup notification, where the local player commits to the battle or
 * retreats. Bind stores the empire, the encounter and its GUID, the left and right group indices,
 * and the setup timer. StartBattle and Retreat look the encounter up again by GUID and post a mode
 * order for the player's contender. When the player leads the group, they also submit the group
 * setup. The hasStartedBattle flag keeps StartBattle from posting twice. State changes dismiss the
 * notification once the battle loads while watching, or once it reaches a report or finished
 * state. When the setup timer expires, StartBattle runs automatically for the local player's
 * empire.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Serialization;
using Prophet;

public class NotificationBattleSetup : NotificationBattleSetupCommon
{
    private Encounter encounter;
    /// <summary>
    /// Set by both StartBattle and Retreat; only StartBattle and the timer handler check it.
    /// </summary>
    private bool hasStartedBattle;

    public EncounterGarrisonSetup SelectedReinforcementGarrisonSetup;
    public Dictionary<GameEntityGUID, bool> ExpandToggleStatesByReinforcements = new Dictionary<GameEntityGUID, bool>();

    public NotificationBattleSetup()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<BattleSetupNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override bool SkipSerialization
    {
        get { return true; }
    }

    /// <summary>
    /// Cannot be dismissed while the encounter is still in Setup; reads the cached Encounter, not
    /// GetEncounter.
    /// </summary>
    public override bool IsDismissible
    {
        get { return this.Encounter.State != EncounterState.Setup; }
    }

    public override bool HardEndTurnBlocker
    {
        // Always blocks ending the turn while the notification exists.
        get { return true; }
    }

    public GameEntityGUID EncounterGUID { get; private set; }

    public int LeftEmpireGroupIndex { get; private set; }
    public int RightEmpireGroupIndex { get; private set; }

    public EncounterMode EncounterMode
    {
        get
        {
            // The mode follows the WatchBattle registry value: Watch when set, Ragnarok otherwise.
            return this.WatchBattle ? EncounterMode.Watch : EncounterMode.Ragnarok;
        }
    }

    private Encounter Encounter
    {
        get { return this.encounter; }
        set
        {
            // Both handlers are detached from the old encounter before the swap, so only the
            // current encounter can dismiss or auto-start this notification.
            if (this.encounter != null)
            {
                this.encounter.StateChanged -= this.Encounter_StateChanged;
                this.encounter.BattleSetupTimerFinished -= this.Encounter_BattleSetupTimerFinished;
            }

            this.encounter = value;

            if (this.encounter != null)
            {
                this.encounter.StateChanged += this.Encounter_StateChanged;
                this.encounter.BattleSetupTimerFinished += this.Encounter_BattleSetupTimerFinished;
            }
        }
    }

    private Empire Empire { get; set; }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventBattleSetup eventFightsReport = gameEvent as EventBattleSetup;
        if (eventFightsReport == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
            return false;
        }

        this.Empire = (Empire)eventFightsReport.Empire;

        this.Encounter = eventFightsReport.Encounter;
        // The GUID is kept separately so the encounter can be found again in the repository by
        // GetEncounter, StartBattle and Retreat.
        this.EncounterGUID = eventFightsReport.Encounter.GUID;

        if (eventFightsReport.Encounter.Groups.Length < 2)
        {
            Gui.LogError("Trying to bind a NotificationBattleReport with less than 2 groups.");
            return false;
        }

        var eventEmpire = gameEvent as Cyrotor.Unity.Event.EmpireEvent;

        this.LeftEmpireGroupIndex = eventFightsReport.Encounter.GetGroupIndexByEmpireIndex(eventEmpire.Empire.Index);
        if (this.LeftEmpireGroupIndex == -1)
        {
            Gui.LogWarning("Trying to bind a NotificationBattleReport for a player that is not directly involved.");
            return false;
        }

        // Same pairing as the report: left 0 gives right 1, and any other left index gives right
        // 0.
        this.RightEmpireGroupIndex = this.LeftEmpireGroupIndex == 0 ? 1 : 0;

        this.IsTimeLimited = this.Encounter.SetupTimeLimit > 0;
        if (this.IsTimeLimited)
        {
            this.TimerStart = Game.Time;
            // SetupTimeLimit is an absolute game time; a limit of 160 bound at Game.Time 100 gives
            // a 60-second duration.
            this.TimerDuration = (float)(this.Encounter.SetupTimeLimit - this.TimerStart);
        }

        return true;
    }

    public override void Unbind()
    {
        // Clearing Encounter first detaches both event handlers before the base unbinds.
        this.Encounter = null;
        base.Unbind();
    }

    public override string GetTitle()
    {
        // May restore and cache the encounter from the repository when the cached reference is
        // null.
        var encounter = this.GetEncounter();
        if (encounter == null)
        {
            return "Unknown encounter";
        }

        if (encounter.Groups.Length < 2 || encounter.Groups[0].Leader == null || encounter.Groups[1].Leader == null)
        {
            return "Inconsistent groups in encounter " + encounter.GUID;
        }

        GameNode orbit = encounter.Orbit;
        if (orbit == null)
        {
            return "Unknown star system in encounter " + encounter.GUID;
        }

        // Both values come from the last Attacker or Defender group led by another empire; the
        // garrison setup is that group's first contender's first garrison setup, when one exists.
        GuiEmpire guiEmpire = null;
        EncounterGarrisonSetup mainGarrisonSetup = null;
        for (var i = 0; i < encounter.Groups.Length; i++)
        {
            if (encounter.Groups[i].Role == EncounterGroupRole.Attacker || encounter.Groups[i].Role == EncounterGroupRole.Defender)
            {
                if (encounter.Groups[i].Leader.Empire != Gui.PlayerEmpire)
                {
                    guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(encounter.Groups[i].Leader.DisplayedEmpire);
                    if (encounter.Groups[i].Setup.ContenderSetups.Count > 0 && encounter.Groups[i].Setup.ContenderSetups[0].GarrisonSetups.Count > 0)
                    {
                        mainGarrisonSetup = encounter.Groups[i].Setup.ContenderSetups[0].GarrisonSetups[0];
                    }
                }
            }
        }

        string leaderAndFaction;
        if (mainGarrisonSetup != null)
        {
            leaderAndFaction = guiEmpire.GetLeaderAndFaction(mainGarrisonSetup.GarrisonGUID, Gui.PlayerEmpire, false, true);
        }
        else
        {
            // Without a garrison setup, the leader and faction text is built from the empire
            // alone.
            leaderAndFaction = guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
        }

        return Gui.Localize(this.guiElement.Title, leaderAndFaction, Gui.HighlightText(orbit.LocalizedName));
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The key string stays as written; values stored under it are only read back with the same
        // key.
        this.EncounterGUID = serializer.SerializeAttribute<GameEntityGUID>("EncounterGUI", this.EncounterGUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

    /// <summary>
    /// Returns the cached encounter or resolves it by EncounterGUID. Storing it through the setter
    /// also attaches the event handlers. Returns null when the service is missing or the GUID is
    /// unknown.
    /// </summary>
    public Encounter GetEncounter()
    {
        if (this.Encounter != null)
        {
            return this.Encounter;
        }

        IEncounterRepositoryService encounterRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IEncounterRepositoryService>();

        Encounter encounter;
        if (encounterRepositoryService != null && encounterRepositoryService.TryGetValue(this.EncounterGUID, out encounter))
        {
            this.Encounter = encounter;
            return encounter;
        }

        return null;
    }

    public void StartBattle()
    {
        // Prevents a second submission, for example a timer expiry after the player has already
        // started.
        if (this.hasStartedBattle)
        {
            return;
        }

        var encounterRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IEncounterRepositoryService>();
        Gui.AssertNotNull(encounterRepositoryService);

        Encounter encounter;
        // A failed lookup returns without setting hasStartedBattle, so a later call can try again.
        if (!encounterRepositoryService.TryGetValue(this.EncounterGUID, out encounter))
        {
            return;
        }

        var empire = Gui.PlayerEmpire;
        var group = encounter.GetGroupByEmpireIndex(empire.Index);
        // The mode order targets only this empire's contender in its group.
        var orderSetMode = new OrderSetEncounterContendersMode(encounter.GUID, group.Index, empire.Index, this.EncounterMode);
        empire.PlayerControllers.Client.PostOrder(orderSetMode);
        // Only the group leader submits the group setup; other members of the group only post
        // their mode.
        if (group.Leader.Empire.Index == empire.Index)
        {
            var orderSubmitSetup = new OrderSubmitEncounterGroupSetup(encounter.GUID, group.Index, group.Setup, false);
            empire.PlayerControllers.Client.PostOrder(orderSubmitSetup);
        }

        if (WatchBattle)
        {
            var prismGameService = Cyrotor.Unity.Framework.Services.GetService<IPrismGameService>();
            Gui.AssertNotNull(prismGameService);

            // Notifies with the cached Encounter rather than the one just looked up.
            prismGameService.Notify(PrismDataType.BattleWatched, null, this.Encounter);
        }

        this.hasStartedBattle = true;
    }

    public void Retreat()
    {
        var encounterRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IEncounterRepositoryService>();
        Gui.AssertNotNull(encounterRepositoryService);

        Encounter encounter;
        if (!encounterRepositoryService.TryGetValue(this.EncounterGUID, out encounter))
        {
            return;
        }

        var empire = Gui.PlayerEmpire;
        var group = encounter.GetGroupByEmpireIndex(empire.Index);
        // Refuses and logs when the group cannot retreat; no orders are posted then.
        if (!group.CanRetreat(null))
        {
            Gui.LogWarning("Trying to retreat when it shouldn't be possible.");
            return;
        }

        var orderSetMode = new OrderSetEncounterContendersMode(encounter.GUID, group.Index, empire.Index, global::EncounterMode.Retreat);
        empire.PlayerControllers.Client.PostOrder(orderSetMode);
        if (group.Leader.Empire.Index == empire.Index)
        {
            var orderSubmitSetup = new OrderSubmitEncounterGroupSetup(encounter.GUID, group.Index, group.Setup, false);
            empire.PlayerControllers.Client.PostOrder(orderSubmitSetup);
        }

        // Marks the battle as started so a later timer expiry does not also call StartBattle.
        this.hasStartedBattle = true;
    }

    private void Encounter_StateChanged(object sender, EncounterStateChangedEventArgs e)
    {
        switch (e.State)
        {
            case EncounterState.Loading:
                // On Loading the notification is dismissed only when watching; otherwise it stays
                // until a report or finished state.
                if (WatchBattle)
                {
                    this.Dismiss();
                }
                break;
            case EncounterState.Report:
            case EncounterState.ReportValidated:
            case EncounterState.Finished:
                this.Dismiss();
                break;
        }
    }

    private void Encounter_BattleSetupTimerFinished(object sender, EventArgs e)
    {
        // Each client receives the timer event; only the local player's own notification acts on
        // it, and only if nothing was submitted yet.
        if (Gui.PlayerEmpire != this.Empire)
        {
            return;
        }

        if (this.hasStartedBattle)
        {
            return;
        }

        this.StartBattle();
    }
}
