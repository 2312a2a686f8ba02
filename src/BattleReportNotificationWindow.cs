/*
 * Displays a battle report notification. On show it takes the NotificationBattleReport from
 * GuiNotification and binds the left (player) and right (enemy) encounter groups to the report and
 * info panels. It also subscribes to the encounter's state and war-exhaust events, whose handlers
 * only set Dirty. Refresh fills the title, play cards, power gauge, arena, retreat notice,
 * camouflage notice, war-exhaust label and watch button from the encounter, and a coroutine draws
 * a circular replay countdown when the replay is time limited. The replay, watch and
 * advanced-report callbacks pass control to the report, to the on-map encounter object or to a
 * modal window, and hovering a play card shows an enlarged copy placed above it. Hiding
 * unsubscribes, stops the timer and unregisters the tutorial disabler target set up at show time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Audio;

using UnityEngine;

public class BattleReportNotificationWindow : BattleCommonNotificationWindow, ISelectedEncounterPlayProvider
{
    #region field
    /// <summary>
    /// Localization key whose localized text replaces the war-exhaust value in
    /// RefreshWarPressureGroup when the scaled trend sits at WarInstance.WarExhaustTrendCap.
    /// </summary>
    public static readonly StaticString MaximumWarExhaustReachedLocalizationKey = "%Max";

    /// <summary>
    /// Watch button label keys; Refresh picks the rewatch key once Encounter.HasBeenWatched is
    /// true.
    /// </summary>
    private static readonly StaticString WatchButtonLabelLocalizationKey = "%NotificationBattleReportWatchButtonTitle";
    private static readonly StaticString RewatchButtonLabelLocalizationKey = "%NotificationBattleReportRewatchButtonTitle";
    public AgeTransform BattlePlayCardsGroup = null;
    public AgeTransform HoveredBattlePlayCardContainer = null;
    public BattlePlayCard PlayerBattlePlayCard = null;
    public BattlePlayCard EnemyBattlePlayCard = null;
    public AgeTransform OpponentHasRetreatedGroup = null;
    public AgePrimitiveLabel OpponentHasRetreatedLabel = null;
    public PlayerBattleGroupReportPanel LeftBattleGroupReportPanel = null;
    public EnemyBattleGroupReportPanel RightBattleGroupReportPanel = null;
    public AgeTransform AdvancedReportButton = null;
    public GuiTutorialDisablerTarget AdvancedReportButtonDisablerTarget;
    public AgeTransform ReplayButton = null;
    public AgeTransform WatchButton = null;
    public AgePrimitiveLabel WatchButtonLabel = null;
    public AgePrimitiveSector ReplayTimerSector = null;
    [Header("WarExhaust")]
    public AgePrimitiveLabel WarExhaustLabel = null;
    /// <summary>
    /// Handle of the running UpdateTimer_Coroutine, or null when no countdown runs; LaunchTimer and
    /// StopReplayTimer stop it through this handle before clearing it.
    /// </summary>
    private UnityEngine.Coroutine timerCoroutine = null;
    /// <summary>
    /// Backing field of HoveredBattlePlayCard; it stays null until the property is first read, and
    /// after that the same card is rebound for every hovered play.
    /// </summary>
    private BattlePlayCard hoveredBattlePlayCard = null;
    /// <summary>
    /// Written by Refresh and read by DisablerTarget_RefreshEnable, so the tutorial disabler keeps
    /// the Advanced Report button disabled after a retreat.
    /// </summary>
    private bool contenderHasRetreated = false;
    #endregion

    #region property
    public GameEntityGUID PlayerEncounterEntityGUID
    {
        get
        {
            return this.PlayerEncounterGroup.EncounterEntityGUID;
        }
    }

    public EncounterPlayDefinition SelectedPlayerPlayDefinition
    {
        get
        {
            return this.PlayerEncounterGroup.Setup.PlayDefinition;
        }
    }

    public EncounterPlayDefinition SelectedEnemyPlayDefinition
    {
        get
        {
            return this.EnemyEncounterGroup.Setup.PlayDefinition;
        }
    }

    /// <summary>
    /// Returns null before OnBeginShow has set the report, or when the report has no encounter;
    /// OnBeginShow and Refresh test for this before using the group properties below.
    /// </summary>
    protected override Encounter Encounter
    {
        get
        {
            return this.NotificationBattleReport != null ? this.NotificationBattleReport.Encounter : null;
        }
    }

    /// <summary>
    /// The player side is whichever group the report marks as left, and the enemy side is the right
    /// one. Both index Encounter.Groups directly, so they need a non-null Encounter and valid
    /// indices.
    /// </summary>
    protected override EncounterGroup PlayerEncounterGroup
    {
        get
        {
            return this.Encounter.Groups[this.NotificationBattleReport.LeftEmpireGroupIndex];
        }
    }

    protected override EncounterGroup EnemyEncounterGroup
    {
        get
        {
            return this.Encounter.Groups[this.NotificationBattleReport.RightEmpireGroupIndex];
        }
    }

    private NotificationBattleReport NotificationBattleReport { get; set; }

    /// <summary>
    /// Created on first read as a child of HoveredBattlePlayCardContainer at local 0,0, and the
    /// container's modifiers are reset afterwards; any read of the property creates the card,
    /// including the check in OnMouseLeavePlayCb.
    /// </summary>
    private BattlePlayCard HoveredBattlePlayCard
    {
        get
        {
            if (this.hoveredBattlePlayCard == null)
            {
                this.hoveredBattlePlayCard = this.HoveredBattlePlayCardContainer.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "PlayerBattlePlayCard");
                this.hoveredBattlePlayCard.AgeTransform.X = 0f;
                this.hoveredBattlePlayCard.AgeTransform.Y = 0f;
                this.HoveredBattlePlayCardContainer.ResetAllModifiers();
            }
            return this.hoveredBattlePlayCard;
        }
    }
    #endregion

    #region method
    protected override IEnumerator Load()
    {
        // Base loading completes before the two report panels load.
        yield return (base.Load());

        this.LeftBattleGroupReportPanel.Load();
        this.RightBattleGroupReportPanel.Load();

        // Each modifier of the hover container's first modifier set gets the GUI's tooltip delay,
        // so the enlarged play card waits as long as a tooltip would. When the GUI service does
        // not implement IGuiTooltipDelayProvider, the delays are left unchanged.
        IGuiTooltipDelayProvider tooltipProvider = Gui.GuiService as IGuiTooltipDelayProvider;
        if (tooltipProvider != null)
        {
            for (int i = 0; i < this.HoveredBattlePlayCardContainer.AgeFirstModifierSet.ModifierItems.Length; i++)
            {
                AgeModifierItem modifier = this.HoveredBattlePlayCardContainer.AgeFirstModifierSet.ModifierItems[i];
                modifier.StartDelay = tooltipProvider.TooltipDelay;
            }
        }
        yield break;
    }

    protected override void Unload()
    {
        base.Unload();

        this.LeftBattleGroupReportPanel.Unload();
        this.RightBattleGroupReportPanel.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        // The cast yields null for any other notification type, and the assert checks for that.
        this.NotificationBattleReport = this.GuiNotification as NotificationBattleReport;

        Gui.AssertNotNull(this.NotificationBattleReport);

        // Without an encounter the window hides itself and returns before binding or subscribing;
        // the null check in OnBeginHide covers this path.
        if (this.Encounter == null)
        {
            Gui.LogWarning("Trying to show a BattleReportNotificationWindow without any encounter.");
            Gui.GuiService.HideWindow(this);
            return;
        }

        // Each report panel gets its own group plus the opposing leader's empire, while each info
        // panel gets only its group. Binding happens before base.OnBeginShow, and the panels are
        // shown right after it.
        this.LeftBattleGroupReportPanel.Bind(this.PlayerEncounterGroup, this.EnemyEncounterGroup.Leader.Empire);
        this.RightBattleGroupReportPanel.Bind(this.EnemyEncounterGroup, this.PlayerEncounterGroup.Leader.Empire);
        this.LeftBattleGroupInfoPanel.Bind(this.PlayerEncounterGroup);
        this.RightBattleGroupInfoPanel.Bind(this.EnemyEncounterGroup);

        base.OnBeginShow(instant);
        this.LeftBattleGroupReportPanel.Show(true);
        this.RightBattleGroupReportPanel.Show(true);
        this.LeftBattleGroupInfoPanel.Show(true);
        this.RightBattleGroupInfoPanel.Show(true);

        // Paired with the removals in OnBeginHide, so these handlers run only while the window is
        // up.
        this.Encounter.StateChanged += Encounter_StateChanged;
        this.Encounter.WarExhaustTrendDifferenceChange += Encounter_WarExhaustTrendDifferenceChange;

        ITimeBubbleRepositoryService timeBubbleRepository = Services.GetService<ITimeBubbleRepositoryService>();
        Gui.AssertNotNull(timeBubbleRepository);

        // Replay is offered only for a replayable, unfinished encounter whose orbit node holds a
        // time bubble for the player empire. The button starts enabled, and the countdown
        // coroutine disables it when time runs out.
        this.ReplayButton.Visible = this.Encounter.CanBeReplayed
                                         && this.Encounter.State != EncounterState.Finished
                                         && timeBubbleRepository.GetValue(this.Encounter.Orbit.NodePosition, Gui.PlayerEmpire) != null;
        this.ReplayButton.Enable = true;

        this.HoveredBattlePlayCardContainer.ResetAllModifiers();

        // Only time-limited replays start the countdown sector.
        if (this.NotificationBattleReport.IsReplayTimeLimited)
        {
            LaunchTimer();
        }

        // The disabler target is optional. Its refresh callback is set only while it is not yet
        // initialized, and registration is skipped when it is already registered, so repeated
        // shows do not register it twice; OnEndHide clears the callback and unregisters.
        if (this.AdvancedReportButtonDisablerTarget != null)
        {
            if (!this.AdvancedReportButtonDisablerTarget.Initialized)
            {
                this.AdvancedReportButtonDisablerTarget.OnRefresh = this.DisablerTarget_RefreshEnable;
            }
            if (!this.AdvancedReportButtonDisablerTarget.IsRegistered)
            {
                this.AdvancedReportButtonDisablerTarget.Register();
            }
        }
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();
        this.HoveredBattlePlayCardContainer.ResetAllModifiers();
    }

    /// <summary>
    /// The handlers are removed and the countdown is stopped before the base hide runs.
    /// </summary>
    protected override void OnBeginHide(bool instant)
    {
        if (this.Encounter != null)
        {
            this.Encounter.StateChanged -= Encounter_StateChanged;
            this.Encounter.WarExhaustTrendDifferenceChange -= Encounter_WarExhaustTrendDifferenceChange;
        }

        StopReplayTimer();
        base.OnBeginHide(instant);
    }

    /// <summary>
    /// Panels are hidden only once the hide has ended, mirroring their show in OnBeginShow.
    /// </summary>
    protected override void OnEndHide()
    {
        this.LeftBattleGroupReportPanel.Hide(true);
        this.RightBattleGroupReportPanel.Hide(true);
        this.LeftBattleGroupInfoPanel.Hide(true);
        this.RightBattleGroupInfoPanel.Hide(true);
        
        if (this.AdvancedReportButtonDisablerTarget != null)
        {
            this.AdvancedReportButtonDisablerTarget.OnRefresh = null;
            this.AdvancedReportButtonDisablerTarget.Unregister();
        }

        base.OnEndHide();
    }

    protected override void Refresh()
    {
        // The encounter is read straight from the report, and the window is left as it is when the
        // encounter is missing.
        Encounter encounter = this.NotificationBattleReport.Encounter;
        if (encounter == null)
        {
            Gui.LogWarning("Trying to refresh a BattleReportNotificationWindow without any encounter.");
            return;
        }

        base.Refresh();

        this.NotificationTitle.Text = this.NotificationBattleReport.GetTitle();

        RefreshBattleTitle();

        this.LeftBattleGroupReportPanel.RefreshNow();
        this.RightBattleGroupReportPanel.RefreshNow();

        this.LeftBattleGroupInfoPanel.RefreshNow();
        this.RightBattleGroupInfoPanel.RefreshNow();

        this.BattlePowerGauge.Refresh(this.PlayerEncounterGroup, this.EnemyEncounterGroup);

        GuiBattleHelpers.RefreshLocationAndArena(this.Encounter, null, null, this.ArenaNameLabel, this.ArenaGroupTooltip);

        RefreshPlayGroup();

        // Defaults to true when no session exists; otherwise the lobby's AllowSpaceBattleRewatch
        // setting decides, defaulting to true. Refresh uses it only for the Watch button.
        bool startingPowerDifferenceEnable = true;
        ISessionService sessionService = Services.GetService<ISessionService>();
        if (sessionService != null && sessionService.Session != null)
        {
            startingPowerDifferenceEnable = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.AllowSpaceBattleRewatch, true);
        }

        // Contenders are looked up by the leaders' empire indices, so luckyOne is the player-side
        // contender and unLucky is the enemy-side one.
        EncounterContender luckyOne = encounter.GetContenderByEmpireIndex(this.PlayerEncounterGroup.Leader.Empire.Index);
        EncounterContender unLucky = encounter.GetContenderByEmpireIndex(this.EnemyEncounterGroup.Leader.Empire.Index);

        var isLuckyYouRetreating = luckyOne.EncounterMode == EncounterMode.Retreat;
        var isUnluckyRetreating  = unLucky.EncounterMode  == EncounterMode.Retreat;
        this.contenderHasRetreated = isLuckyYouRetreating || isUnluckyRetreating;
        // A retreat on either side replaces the play cards with the retreat notice, whose key
        // depends on which side left. It also disables Advanced Report and gives it a failure
        // tooltip flagged ContenderHasRetreated.
        if (this.contenderHasRetreated)
        {
            this.BattlePlayCardsGroup.Visible = false;
            this.OpponentHasRetreatedGroup.Visible = true;
            this.OpponentHasRetreatedLabel.Text = Gui.Localize(isLuckyYouRetreating
                                                                    ? "%NotificationBattleReportPlayerRetreatedTitle"
                                                                    : "%NotificationBattleReportOpponentRetreatedTitle");
            this.AdvancedReportButton.Enable = false;
            this.AdvancedReportButton.GetComponent<AgeTooltip>().Content = Gui.FormatFailure("%NotificationBattleReportAdvancedReportButtonDescription",
                                                                                              FailureFlags.ContenderHasRetreated);
        }
        else
        {
            this.BattlePlayCardsGroup.Visible = true;
            this.OpponentHasRetreatedGroup.Visible = false;
            this.AdvancedReportButton.Enable = true;
            this.AdvancedReportButton.GetComponent<AgeTooltip>().Content = Gui.Localize("%NotificationBattleReportAdvancedReportButtonDescription");
        }

        //Refresh camouflage after the retreat state so it can stop displaying camouflage in case of retreat
        RefreshCamouflage(isLuckyYouRetreating || isUnluckyRetreating);

        // The war-exhaust label starts hidden. It is shown only when both contenders' displayed
        // empires are MajorEmpire and the enemy's foreign affairs records a relation in the major
        // War state with the player-side empire.
        this.WarExhaustLabel.Visible = false;

        if (unLucky.DisplayedEmpire is MajorEmpire && luckyOne.DisplayedEmpire is MajorEmpire)
        {
            var departmentOfForeignAffairs = unLucky.Empire.GetAgency<DepartmentOfForeignAffairs>();
            Gui.AssertNotNull(departmentOfForeignAffairs);

            var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(luckyOne.Empire);
            if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.War)
            {
                this.WarExhaustLabel.Visible = true;
                RefreshWarPressureGroup();
            }
        }

        // Watch is offered when the rewatch setting allows it and neither side retreated.
        this.WatchButton.Visible = startingPowerDifferenceEnable && isLuckyYouRetreating == false && isUnluckyRetreating == false;

        this.WatchButtonLabel.Text = this.Encounter.HasBeenWatched ? RewatchButtonLabelLocalizationKey : WatchButtonLabelLocalizationKey;

        this.AdvancedReportButton.AgeTooltip.Content = Gui.Localize("%NotificationBattleReportAdvancedReportButtonDescription");

        // Runs after contenderHasRetreated has been set, because the disabler callback reads that
        // field to set the button's Enable.
        if (this.AdvancedReportButtonDisablerTarget != null)
        {
            this.AdvancedReportButtonDisablerTarget.Refresh();
        }
    }

    protected override void OnDismissCb(GameObject obj = null)
    {
        base.OnDismissCb(obj);

        // Only refuse the replay for the player that hasn't watched it
        if (this.Encounter.CanBeReplayed &&
            this.Encounter.ReplayEmpire == Gui.PlayerEmpire &&
            this.Encounter.State != EncounterState.Finished)
        {
            this.NotificationBattleReport.RefuseReplay();
        }
    }

    private void RefreshBattleTitle()
    {
        // Looks up the GUI element named by the player group's EndBattleStatus descriptor and uses
        // its localized title and its description. Without a player group or a matching element,
        // the title falls back to fixed English text with an empty tooltip.
        if (this.PlayerEncounterGroup != null)
        {
            GuiElement descriptorElement = Gui.GetGuiElement(this.PlayerEncounterGroup.GetDescriptorNameFromType("EndBattleStatus"));

            if (descriptorElement != null)
            {
                this.BattleTitle.Text = Gui.Localize(descriptorElement.Title);
                this.BattleTitle.AgeTransform.AgeTooltip.Content = descriptorElement.Description;
                return;
            }
        }

        this.BattleTitle.Text = "Unknown encounter result";
        this.BattleTitle.AgeTransform.AgeTooltip.Content = string.Empty;
    }

    private void RefreshPlayGroup()
    {
        // Each card gets this window as play provider, its own leader's empire and its group's
        // flotilla setups, with the other side's leader as opposing empire.
        this.PlayerBattlePlayCard.Bind(this,
                                       new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.SelectedPlayerPlayDefinition)),
                                       this.PlayerEncounterGroup.Leader.Empire,
                                       opposingEmpire: this.EnemyEncounterGroup.Leader.Empire,
                                       flotillaSetups: this.PlayerEncounterGroup.Setup.FlotillaSetups);
        this.EnemyBattlePlayCard.Bind(this,
                                      new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.SelectedEnemyPlayDefinition)),
                                      this.EnemyEncounterGroup.Leader.Empire,
                                      opposingEmpire: this.PlayerEncounterGroup.Leader.Empire,
                                      flotillaSetups: this.EnemyEncounterGroup.Setup.FlotillaSetups);
    }

    private void RefreshWarPressureGroup()
    {
        // The encounter's trend difference is negated when the player-side leader has the Defender
        // role in the war between the two leaders. For example, 3 with the player defending
        // becomes -3 and picks the red colour, 3 for a non-defender picks blue, and exactly 0
        // keeps ColorLabelVariable and prints "0".
        var warExhaustTrendDifference = this.NotificationBattleReport.Encounter.WarExhaustTrendDifference;

        var diplomaticWarRepository = Services.GetService<IDiplomaticWarRepositoryService>();
        Game.AssertNotNull(diplomaticWarRepository);

        WarInstance warInstance = null;
        // With no war instance between the two leaders, the method returns and leaves the label
        // text unchanged.
        if (!diplomaticWarRepository.TryGetWarInstanceOpposingEmpires(this.PlayerEncounterGroup.Leader.Empire, this.EnemyEncounterGroup.Leader.Empire, out warInstance))
        {
            return;
        }

        if (warInstance.GetRole(this.PlayerEncounterGroup.Leader.Empire) == WarGroup.Role.Defender)
        {
            warExhaustTrendDifference *= -1;
        }

        var warColorVariable = Gui.GetColor("ColorLabelVariable");
        if (warExhaustTrendDifference > 0f)
        {
            warColorVariable = Gui.GetColor("WarExhaustColorPositiveBlue");
        }
        else if (warExhaustTrendDifference < 0f)
        {
            warColorVariable = Gui.GetColor("WarExhaustColorNegativeRed");
        }
        var colorKey = warColorVariable.ToAgeHexaKey(true);

        var pressureText = Gui.ColorizeText("[pressure]", Color.white);
        var valueText = warExhaustTrendDifference != 0 ? warExhaustTrendDifference.ToString(1) : "0";

        // The player's exhaust trend with the enemy's displayed empire is scaled by the game speed
        // multiplier and by 100. When its magnitude is within 0.01 of WarExhaustTrendCap, the
        // value is replaced by the localized maximum text; for example, a trend of 0.5 at
        // multiplier 1 gives 50, which shows that text only if the cap is 50.
        var difference = Gui.PlayerGuiEmpire.GetExhaustTrendWith(this.EnemyEncounterGroup.Leader.DisplayedEmpire) * Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier) * 100;
        if (Math.Abs(Math.Abs(difference) - WarInstance.WarExhaustTrendCap) < 0.01f)
        {
            valueText = Gui.Localize(BattleReportNotificationWindow.MaximumWarExhaustReachedLocalizationKey);
        }

        // The label joins the white "[pressure]" tag, the localized war-exhaust title, the colour
        // key, the value and the "#REVERT#" marker.
        this.WarExhaustLabel.Text = string.Format("{0} {1}: {2}{3}{4}", pressureText, Gui.Localize(Gui.GetTitle(DiplomacyScreen.WarExhaustGuiElementName)), colorKey, valueText, "#REVERT#");
    }

    private void RefreshCamouflage(bool hasAnyContenderRetreated)
    {
        // Only the enemy panel's camouflage notice is changed. It shows when no contender
        // retreated and that panel reports a camouflaged ship in the garrison, and nothing happens
        // when the panel or label is not assigned.
        if (this.RightBattleGroupReportPanel != null && this.RightBattleGroupReportPanel.CamouflageRevealedLabel != null)
        {
            this.RightBattleGroupReportPanel.CamouflageRevealedLabel.Visible = (hasAnyContenderRetreated == false) && this.RightBattleGroupReportPanel.IsAnyShipCamouflagedInGarrison();
        }
    }

    /// <summary>
    /// Returns the player group's play definition only when the report has an encounter, and null
    /// otherwise.
    /// </summary>
    private EncounterPlayDefinition GetSelectedPlay()
    {
        Encounter encounter = this.NotificationBattleReport.Encounter;
        if (encounter != null)
        {
            return this.PlayerEncounterGroup.PlayDefinition;
        }
        return null;
    }

    private void LaunchTimer()
    {
        // Any running countdown is stopped first, so at most one coroutine drives the sector.
        if (this.timerCoroutine != null)
        {
            this.StopCoroutine(this.timerCoroutine);
            this.timerCoroutine = null;
        }

        this.timerCoroutine = this.StartCoroutine(UpdateTimer_Coroutine());
    }

    private IEnumerator UpdateTimer_Coroutine()
    {
        this.ReplayTimerSector.AgeTransform.Visible = true;
        this.ReplayButton.Enable = true;

        // The sector's MaxAngle follows the remaining-time ratio each frame, so a ratio of 0.25
        // draws 90 degrees. The loop ends when the window is no longer shown or the ratio reaches
        // 0 or below; the sector then collapses to 0 and Replay is disabled.
        float remainingTimeRatio = this.NotificationBattleReport.GetReplayTimeLeftRatio();

        while (this.Shown && remainingTimeRatio > 0f)
        {
            ReplayTimerSector.MaxAngle = 360 * remainingTimeRatio;
            yield return null;
            remainingTimeRatio = this.NotificationBattleReport.GetReplayTimeLeftRatio();
        }

        ReplayTimerSector.MaxAngle = 0f;
        this.ReplayButton.Enable = false;

        // Clearing the handle tells LaunchTimer and StopReplayTimer that there is nothing left to
        // stop.
        this.timerCoroutine = null;
    }

    private void StopReplayTimer()
    {
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }

        // The sector is hidden even when no coroutine was running.
        ReplayTimerSector.AgeTransform.Visible = false;
    }

    private void OnAdvancedReportCb(GameObject obj)
    {
        // The notification is toggled with false, and then the modal advanced-report window opens
        // with the same report. When an IPrismGameService is registered, it is notified that the
        // advanced report was used.
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        AdvancedEncounterReportModalWindow window = Gui.GuiService.GetWindow<AdvancedEncounterReportModalWindow>();
        window.NotificationBattleReport = this.NotificationBattleReport;
        Gui.GuiService.ShowWindow(window);

        IPrismGameService prismService = Services.GetService<IPrismGameService>();
        if (prismService != null)
        {
            prismService.Notify(PrismDataType.BattleUsedAdvancedReport, null, this.Encounter);
        }
    }

    private void OnWatchCb(GameObject obj)
    {
        GalaxyEncounter galaxyEncounter = null;

        // The on-map encounter object is found through the galaxy entity factory by encounter
        // GUID, and the watch starts for the player empire's index. A missing object or component
        // only logs an error.
        IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
        GameObject gameObject;
        if (galaxyEntityFactoryService.TryGetValue(this.Encounter.GUID, out gameObject))
        {
            galaxyEncounter = gameObject.GetComponent<GalaxyEncounter>();
        }

        if (galaxyEncounter != null)
        {
            galaxyEncounter.StartPostExecutionWatch(Gui.PlayerEmpire.Index, this.Encounter);
            IPrismGameService prismService = Services.GetService<IPrismGameService>();
            if (prismService != null)
            {
                prismService.Notify(PrismDataType.BattleRewatched, null, this.Encounter);
            }
        }
        else
        {
            Diagnostics.LogError("Failed to retrieve GalaxyEncounter #{0}", this.Encounter.GUID);
        }
    }

    private void OnReplayCb(GameObject obj)
    {
        // The report accepts the replay here; RefuseReplay is called from OnDismissCb instead.
        this.NotificationBattleReport.AcceptReplay();
    }

    private void OnMouseEnterPlayCb(GameObject obj = null)
    {
        BattlePlayCard battlePlayCard = obj.GetComponent<BattlePlayCard>();
        if (battlePlayCard != null)
        {
            // The shared hover card is rebound to the hovered card's slot, empire, index, opposing
            // empire and flotillas, with its toggle shown and set off.
            this.HoveredBattlePlayCard.Bind(this,
                                            battlePlayCard.GuiBattlePlaySlot,
                                            battlePlayCard.Empire,
                                            false,
                                            false,
                                            battlePlayCard.Index,
                                            opposingEmpire: battlePlayCard.OpposingEmpire,
                                            flotillaSetups: battlePlayCard.FlotillaSetups);

            this.HoveredBattlePlayCard.Toggle.Visible = true;
            this.HoveredBattlePlayCard.Toggle.State = false;

            // The container sits above the hovered card: card Y 400, container height 150 and
            // bottom margin 10 give Y 240. Player cards share their left edge with it under a
            // TopLeft pivot, while enemy cards share their right edge: card X 600, width 200 and
            // container width 300 give X 500 under a TopRight pivot.
            this.HoveredBattlePlayCardContainer.Y = battlePlayCard.AgeTransform.Y - this.HoveredBattlePlayCardContainer.Height - this.HoveredBattlePlayCardContainer.PixelMarginBottom;
            if (battlePlayCard.Empire == this.PlayerEncounterGroup.Leader.Empire)
            {
                this.HoveredBattlePlayCardContainer.X = battlePlayCard.AgeTransform.X;
                this.HoveredBattlePlayCardContainer.PivotMode = AgePivotMode.TopLeft;
            }
            else
            {
                this.HoveredBattlePlayCardContainer.X = battlePlayCard.AgeTransform.X + (battlePlayCard.AgeTransform.Width - this.HoveredBattlePlayCardContainer.Width);
                this.HoveredBattlePlayCardContainer.PivotMode = AgePivotMode.TopRight;
            }

            // Resetting then starting replays the container's modifiers from the beginning,
            // including the start delay set in Load.
            this.HoveredBattlePlayCardContainer.ResetAllModifiers();
            this.HoveredBattlePlayCardContainer.StartAllModifiers();
        }
    }

    private void OnMouseLeavePlayCb(GameObject obj = null)
    {
        // Only a bound card is unbound, after which the container's modifiers are started with
        // false.
        if (this.HoveredBattlePlayCard != null && this.HoveredBattlePlayCard.IsBound == true)
        {
            this.HoveredBattlePlayCard.Unbind();
            this.HoveredBattlePlayCardContainer.StartAllModifiers(false);
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Both encounter handlers only set Dirty, and they are attached only between OnBeginShow and
    /// OnBeginHide.
    /// </summary>
    private void Encounter_StateChanged(object sender, EncounterStateChangedEventArgs e)
    {
        this.Dirty = true;
    }

    private void Encounter_WarExhaustTrendDifferenceChange(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Callback of the tutorial disabler target: it reports the Advanced Report button and its
    /// tooltip, and enables the button only when no contender had retreated at the last Refresh.
    /// </summary>
    private void DisablerTarget_RefreshEnable(out AgeTransform target, out AgeTooltip tooltip)
    {
        target = AdvancedReportButton;
        tooltip = AdvancedReportButton.AgeTooltip;

        AdvancedReportButton.Enable = !this.contenderHasRetreated;
    }
    #endregion
}
