/*
 * Drives four notification windows: one for setting up a pending space battle, one for a
 * constellation changing owner, one listing finished constructions and one listing star systems
 * whose construction queue is empty. The battle setup window takes its encounter from the
 * notification when it begins to show, binds the player's group to the left panels and the enemy's
 * to the right, and redraws everything in Refresh. Setup changes and encounter state changes only
 * set Dirty, so redrawing is deferred to the next refresh. Starting the battle or retreating marks
 * the player ready through RefreshReadyState, which locks most controls. The construction windows
 * resolve GUIDs through a repository reference obtained once the game is created, and bind one
 * table line per entry.
 */
namespace Prophet
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text;
    using Cyrotor;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Gui;

    using UnityEngine;

    using Diagnostics = System.Diagnostics;

    /// <summary>
    /// Setup screen for one battle encounter: the player picks a play, toggles watching, then
    /// starts the battle or retreats, optionally under a time limit shown by a shrinking gauge.
    /// </summary>
    public class BattleSetupNotificationWindow : BattleCommonNotificationWindow
    {
        /// <summary>
        /// Registry key that OnSwitchWatchBattleCb writes the watch toggle's state to each time the
        /// toggle is switched.
        /// </summary>
        public static readonly StaticString WatchSpaceBattleToggleRegistryPath = "UserOptions/WatchSpaceBattleToggle";

        /// <summary>
        /// OnRetreatCb uses this message when no escape node was found for a player fleet and no
        /// fleet was added to the concerned list.
        /// </summary>
        private static readonly StaticString NoRetreatPossibleLocalizationKey = "%NotificationBattleSetupNoRetreatPossible";

        /// <summary>
        /// OnRetreatCb uses this message when a fleet's best escape node is still unknown to the
        /// player empire.
        /// </summary>
        private static readonly StaticString UnknownRetreatLocalizationKey = "%NotificationBattleSetupUnknownRetreat";

        /// <summary>
        /// OnRetreatCb uses this message when no player ship has more than 60% of its maximum
        /// health; it takes precedence over the other two keys.
        /// </summary>
        private static readonly StaticString RetreatAllFleetsDestroyedLocalizationKey = "%NotificationBattleSetupRetreatAllFleetsDestroyed";

        [SerializeField]
        public AgeControlButton PreviousPlayButton = null;

        [SerializeField]
        public AgeControlButton NextPlayButton = null;

        [SerializeField]
        public AgeTransform SelectedPlayCardContainer = null;

        [SerializeField]
        public BattleGroupSetupPanel LeftBattleGroupSetupPanel = null;

        [SerializeField]
        public BattleGroupSetupPanel RightBattleGroupSetupPanel = null;

        [SerializeField]
        public AgeControlToggle WatchBattleToggle = null;

        [SerializeField]
        public AgeTransform StartBattleButton = null;

        [SerializeField]
        public AgeTransform StartBattleLabel = null;

        [SerializeField]
        public AgePrimitiveLabel StartBattleReadyLabel = null;

        [SerializeField]
        public AgeTransform StartBattleIcon = null;

        [SerializeField]
        public AgeModifierSet StartBattleReadyIconModifier = null;

        [SerializeField]
        public AgeTransform RetreatButton = null;

        [SerializeField]
        public AgeTransform ArenaGroup = null;

        [SerializeField]
        public AgeTransform PowerBalanceGroup = null;

        [SerializeField]
        public AgeTransform PlayInfoContainer = null;

        [SerializeField]
        public AgeTransform AdvancedPlayButton = null;

        [SerializeField]
        public GuiTutorialDisablerTarget AdvancedPlayButtonDisablerTarget = null;

        [SerializeField]
        public AgeTransform MoveReinforcementUp = null;

        [SerializeField]
        public AgeTransform MoveReinforcementDown = null;

        [SerializeField]
        public AgeTransform PlayGroup = null;

        [SerializeField]
        public AgeTransform ReplayFeedback = null;

        [SerializeField]
        public AgeTransform TimerGauge = null;

        /// <summary>
        /// Set only by RefreshReadyState; DisablerTarget_RefreshEnable also reads it so the
        /// advanced play button stays locked once the player is ready.
        /// </summary>
        private bool playerIsReady;

        /// <summary>
        /// Handle of the running timer coroutine, or null when none is running; LaunchTimer uses it
        /// to stop a previous run before starting a new one.
        /// </summary>
        private UnityEngine.Coroutine timerCoroutine;

        /// <summary>
        /// Scratch builder passed by ref to AgeUtils.CleanLine in OnBeginShow so the ready label
        /// text can be measured without allocating a new builder.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder();

        /// <summary>
        /// Created on first access through SelectedPlayCard and reused for every later binding.
        /// </summary>
        private BattlePlayCard selectedPlayCard;

        /// <summary>
        /// Assigned in OnBeginShow and cleared in OnEndHide, so Encounter returns null outside a
        /// shown period.
        /// </summary>
        private Encounter encounter;

        /// <summary>
        /// Reused buffer that CanRetreat fills with reasons in Refresh; it is cleared before each
        /// call so reasons from an earlier refresh do not carry over.
        /// </summary>
        private List<FailureInfo> failureInfos = new List<FailureInfo>();

        #region Properties.
        protected override Encounter Encounter
        {
            get
            {
                return this.encounter;
            }
        }

        protected override EncounterGroup PlayerEncounterGroup
        {
            get
            {
                // Only valid while Encounter is set, because the group array is read from it; the
                // index comes from the notification, not from the empire.
                return this.Encounter.Groups[this.NotificationBattleSetup.LeftEmpireGroupIndex];
            }
        }

        protected override EncounterGroup EnemyEncounterGroup
        {
            get
            {
                // Same access pattern as PlayerEncounterGroup, using the notification's right-hand
                // group index.
                return this.Encounter.Groups[this.NotificationBattleSetup.RightEmpireGroupIndex];
            }
        }

        private NotificationBattleSetup NotificationBattleSetup { get; set; }

        private BattlePlayCard SelectedPlayCard
        {
            get
            {
                // The card is created lazily under SelectedPlayCardContainer and pinned to the
                // container's origin, so every later bind reuses this one instance.
                if (this.selectedPlayCard == null)
                {
                    this.selectedPlayCard = this.SelectedPlayCardContainer.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "SelectedPlayCard");
                    this.selectedPlayCard.AgeTransform.X = 0f;
                    this.selectedPlayCard.AgeTransform.Y = 0f;
                }

                return this.selectedPlayCard;
            }
        }

        private int MaxPlayIndex
        {
            get
            {
                // Returns the number of available plays, not the last index; the play callbacks
                // use it as the modulus for wrapping, so 3 plays give indices 0 to 2.
                ReadOnlyCollection<EncounterPlayDefinition> availablePlays = this.PlayerEncounterGroup.AvailablePlays;
                return availablePlays.Count;
            }
        }

        private int SelectedPlayIndex
        {
            get
            {
                ReadOnlyCollection<EncounterPlayDefinition> availablePlays = this.PlayerEncounterGroup.AvailablePlays;
                // Linear search comparing definitions with ==; returns -1 when the group's current
                // play is not among the available plays.
                for (int i = 0; i < availablePlays.Count; i++)
                {
                    if (availablePlays[i] == this.PlayerEncounterGroup.Setup.PlayDefinition)
                    {
                        return i;
                    }
                }

                return -1;
            }

            set
            {
                ReadOnlyCollection<EncounterPlayDefinition> availablePlays = this.PlayerEncounterGroup.AvailablePlays;
                // The group's play is set first, then the card is rebound with the new index, so
                // the card shows the choice at once instead of waiting for the next refresh.
                this.PlayerEncounterGroup.SetSetupPlay(availablePlays[value]);
                this.SelectedPlayCard.Bind(
                    this,
                    new GuiBattlePlaySlot(global::Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.SelectedPlay)),
                    this.PlayerEncounterGroup.Leader.Empire,
                    false,
                    false,
                    value,
                    null,
                    null,
                    this.PlayerEncounterGroup.Setup.FlotillaSetups);
            }
        }

        private EncounterPlayDefinition SelectedPlay
        {
            get
            {
                // Returns null instead of dereferencing groups while no encounter is bound, which
                // lets RefreshPlayGroup and OnAdvancedPlayCb test it safely.
                if (this.Encounter != null)
                {
                    return this.PlayerEncounterGroup.Setup.PlayDefinition;
                }

                return null;
            }
        }

        #endregion.

        #region Gui Callbacks.
        protected override void OnBeginShow(bool instant)
        {
            // The as-cast leaves the property null if the notification is missing or of another
            // type, which the next check handles by closing the window.
            this.NotificationBattleSetup = this.GuiNotification as NotificationBattleSetup;
            if (this.NotificationBattleSetup == null)
            {
                global::Gui.LogWarning("Trying to show a BattleSetupNotificationWindow without any GuiNotification.");
                // The window is hidden with notify false and the rest of the show sequence is
                // skipped.
                global::Gui.GuiService.HideWindow(this, notify: false);
                return;
            }

            // The encounter is fetched once here and cached; Encounter_StateChanged is attached
            // only when it exists, and OnEndHide detaches it.
            this.encounter = this.NotificationBattleSetup.GetEncounter();
            if (this.encounter != null)
            {
                this.encounter.StateChanged += this.Encounter_StateChanged;
            }

            if (this.Encounter == null)
            {
                global::Gui.LogWarning("Trying to show a BattleSetupNotificationWindow without any encounter.");
                global::Gui.GuiService.HideWindow(this, notify: false);
                return;
            }

            // Each setup panel receives its own group and the opposing empire, so the left panel
            // pairs the player's group with the enemy leader's empire and the right panel does the
            // reverse.
            this.LeftBattleGroupSetupPanel.Bind(this.PlayerEncounterGroup, this.EnemyEncounterGroup.Leader.Empire);
            this.RightBattleGroupSetupPanel.Bind(this.EnemyEncounterGroup, this.PlayerEncounterGroup.Leader.Empire);

            this.LeftBattleGroupInfoPanel.Bind(this.PlayerEncounterGroup);
            this.RightBattleGroupInfoPanel.Bind(this.EnemyEncounterGroup);

            // Called only after all four panels are bound, so the base show runs with the panels
            // already holding their groups.
            base.OnBeginShow(instant);

            // The localized ready text is cleaned and then measured with the label's font, size
            // and caps setting, plus its left and right pixel margins.
            string startBattleReadyLabelText = global::Gui.Localize(this.StartBattleReadyLabel.Text);
            AgeUtils.CleanLine(startBattleReadyLabelText, ref this.stringBuilder);
            float startBattleReadyLabelPixelWidth = this.StartBattleReadyLabel.Font.ComputeTextWidth(this.stringBuilder.ToString(), this.StartBattleReadyLabel.UsedSize, this.StartBattleReadyLabel.ForceCaps, false) + this.StartBattleReadyLabel.AgeTransform.PixelMarginLeft + this.StartBattleReadyLabel.AgeTransform.PixelMarginRight;
            // The button only grows: with 120 px of text and margins of 10 and 10 the required
            // width is 140, so a 130 px button becomes 140 px, while a 160 px button keeps its
            // width.
            if (startBattleReadyLabelPixelWidth > this.StartBattleButton.Width)
            {
                this.StartBattleButton.Width = startBattleReadyLabelPixelWidth;
            }

            this.LeftBattleGroupSetupPanel.Show(instant: true);
            this.RightBattleGroupSetupPanel.Show(instant: true);
            this.LeftBattleGroupInfoPanel.Show(instant: true);
            this.RightBattleGroupInfoPanel.Show(instant: true);

            // The timer runs only for time-limited setups; RefreshReadyState hides the gauge in
            // the other cases.
            if (this.NotificationBattleSetup.IsTimeLimited)
            {
                this.LaunchTimer();
            }

            // RefreshNow draws the whole window once before the setup-modified handlers are
            // attached below.
            this.RefreshNow();
            this.ReplayFeedback.Visible = this.Encounter.CanBeReplayed;

            // Every group, not just the player's, is watched, so a change made by either side
            // marks the window dirty.
            for (int i = 0; i < this.Encounter.Groups.Length; i++)
            {
                this.Encounter.Groups[i].OnSetupModified += this.EncounterGroup_OnSetupModified;
            }

            if (this.AdvancedPlayButtonDisablerTarget != null)
            {
                // The refresh callback is only assigned while the target is not yet initialized,
                // and the target is registered once; OnEndHide clears the callback and unregisters
                // it.
                if (!this.AdvancedPlayButtonDisablerTarget.Initialized)
                {
                    this.AdvancedPlayButtonDisablerTarget.OnRefresh = this.DisablerTarget_RefreshEnable;
                }

                if (!this.AdvancedPlayButtonDisablerTarget.IsRegistered)
                {
                    this.AdvancedPlayButtonDisablerTarget.Register();
                }
            }
        }

        protected override void OnBeginHide(bool instant)
        {
            // The loop condition tolerates a null encounter or group array, which is the case when
            // OnBeginShow closed the window early.
            for (int i = 0; this.Encounter != null && this.Encounter.Groups != null && i < this.Encounter.Groups.Length; i++)
            {
                this.Encounter.Groups[i].OnSetupModified -= this.EncounterGroup_OnSetupModified;
            }

            base.OnBeginHide(instant);
        }

        protected override void OnEndHide()
        {
            // The panels are hidden instantly once the hide animation has ended, matching the
            // instant show in OnBeginShow.
            this.LeftBattleGroupSetupPanel.Hide(instant: true);
            this.RightBattleGroupSetupPanel.Hide(instant: true);
            this.LeftBattleGroupInfoPanel.Hide(instant: true);
            this.RightBattleGroupInfoPanel.Hide(instant: true);

            if (this.AdvancedPlayButtonDisablerTarget != null)
            {
                this.AdvancedPlayButtonDisablerTarget.OnRefresh = null;
                this.AdvancedPlayButtonDisablerTarget.Unregister();
            }

            base.OnEndHide();
            // The state handler is detached and the cached encounter dropped only after
            // base.OnEndHide has run, so any base hide logic still sees the encounter.
            if (this.encounter != null)
            {
                this.encounter.StateChanged -= this.Encounter_StateChanged;
            }

            this.encounter = null;
        }

        protected override void Refresh()
        {
            // Refresh can fire after OnEndHide cleared the encounter; it logs and returns before
            // touching any group.
            if (this.Encounter == null)
            {
                global::Gui.LogWarning("Trying to refresh a BattleSetupNotificationWindow without any encounter.");
                return;
            }

            base.Refresh();

            this.NotificationTitle.Text = this.NotificationBattleSetup.GetTitle();
            // The toggle always shows the notification's WatchBattle value; what the player
            // toggles goes to the registry through OnSwitchWatchBattleCb.
            this.WatchBattleToggle.State = this.NotificationBattleSetup.WatchBattle;
            this.RefreshBattleTitle();
            this.LeftBattleGroupInfoPanel.RefreshNow();
            this.RightBattleGroupInfoPanel.RefreshNow();
            this.LeftBattleGroupSetupPanel.RefreshNow();
            this.RightBattleGroupSetupPanel.RefreshNow();
            this.BattlePowerGauge.Refresh(this.PlayerEncounterGroup, this.EnemyEncounterGroup, refreshInstantly: true);
            GuiBattleHelpers.RefreshLocationAndArena(this.Encounter, null, null, this.ArenaNameLabel, this.ArenaGroupTooltip);
            // RefreshPlayGroup may enable the play buttons, and RefreshReadyState runs after it so
            // that a validated setup disables them again.
            this.RefreshPlayGroup();
            this.RefreshReadyState(this.PlayerEncounterGroup.HasSetupBeenValidated);
            this.AdvancedPlayButton.AgeTooltip.Content = global::Gui.Localize("%NotificationBattleSetupAdvancedPlayButtonDescription");

            if (this.AdvancedPlayButtonDisablerTarget != null)
            {
                // Lets the tutorial disabler re-evaluate the advanced play button after the ready
                // state above has been applied.
                this.AdvancedPlayButtonDisablerTarget.Refresh();
            }

            string potentialRetreatTooltip = global::Gui.Localize("%NotificationBattleSetupRetreatButtonDescription");
            // Empires that can use honor get an extra line in the retreat tooltip warning about
            // honor loss.
            if (this.PlayerEncounterGroup.Leader.Empire.CanUseHonor)
            {
                potentialRetreatTooltip = potentialRetreatTooltip + "\n" + global::Gui.Localize("%HonorLossAddendumDescription");
            }

            this.failureInfos.Clear();
            // This check has to come after RefreshReadyState, which re-enables the retreat button
            // whenever the player is not ready; placed earlier, a failed check would be
            // overwritten.
            if (this.PlayerEncounterGroup.CanRetreat(this.failureInfos))
            {
                this.RetreatButton.AgeTooltip.Content = potentialRetreatTooltip;
            }
            else
            {
                this.RetreatButton.Enable = false;
                // When retreat is not allowed the button is disabled and its tooltip lists each
                // failure reason gathered by CanRetreat.
                this.RetreatButton.AgeTooltip.Content = global::Gui.FormatFailureInfos(potentialRetreatTooltip, this.failureInfos, global::Gui.Rounding.None);
            }
        }

        protected override void OnShowLocationCb(GameObject obj = null)
        {
            // The encounter is fetched again from the notification here rather than read from the
            // cached field.
            Encounter encounter = this.NotificationBattleSetup.GetEncounter();
            if (encounter == null)
            {
                return;
            }

            // At least two groups are required before the view moves to the encounter's galaxy
            // position; otherwise the callback does nothing.
            if (encounter.Groups.Length < 2)
            {
                return;
            }

            global::Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(encounter.Orbit.GalaxyPosition);
            // The notification is toggled off after the view change so the map stays visible.
            global::Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        }

        #endregion.

        #region Refreshes
        private void RefreshBattleTitle()
        {
            Encounter encounter = this.NotificationBattleSetup.GetEncounter();
            // The title uses the arena's orbit; when the orbit is null the previous title text is
            // left as it is.
            GameNode orbit = encounter.Arena.Orbit;
            if (orbit != null)
            {
                this.BattleTitle.Text = global::Gui.Localize("%NotificationBattleSetupTitleFormat", orbit.LocalizedName);
            }
        }

        private void LaunchTimer()
        {
            // Any earlier coroutine is stopped first, so only one timer updates the gauge at a
            // time.
            if (this.timerCoroutine != null)
            {
                this.StopCoroutine(this.timerCoroutine);
                this.timerCoroutine = null;
            }

            this.timerCoroutine = this.StartCoroutine(this.UpdateTimer_Coroutine());
        }

        private IEnumerator UpdateTimer_Coroutine()
        {
            // Runs once per frame while the window is shown; when the loop exits the gauge is
            // hidden and the handle cleared so LaunchTimer sees no running timer.
            while (this.Shown)
            {
                float remainingTimeRatio = this.NotificationBattleSetup.GetTimeLeftRatio();
                // The gauge shrinks symmetrically toward the center: a ratio of 1 gives 0 and 100
                // (full width), 0.5 gives 25 and 75, and 0 gives 50 and 50 (empty).
                this.TimerGauge.PercentLeft = 50f - 50f * remainingTimeRatio;
                this.TimerGauge.PercentRight = 50f + 50f * remainingTimeRatio;
                yield return null;
            }

            this.TimerGauge.Visible = false;
            this.timerCoroutine = null;
        }

        private void RefreshPlayGroup()
        {
            // With a selected play the card is rebound and both play arrows are enabled;
            // RefreshReadyState may disable the arrows again afterwards.
            if (this.SelectedPlay != null)
            {
                this.SelectedPlayCard.Bind(
                    this,
                    new GuiBattlePlaySlot(global::Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.SelectedPlay)),
                    this.PlayerEncounterGroup.Leader.Empire,
                    false,
                    false,
                    this.SelectedPlayIndex,
                    null,
                    null,
                    this.PlayerEncounterGroup.Setup.FlotillaSetups);
                this.NextPlayButton.Enable = true;
                this.PreviousPlayButton.Enable = true;
            }
            else
            {
                // Without a selected play the card is unbound and hidden and both arrows are
                // disabled, so the modulo in the play callbacks is not reached from this state.
                this.SelectedPlayCard.Unbind();
                this.SelectedPlayCard.AgeTransform.Visible = false;
                this.NextPlayButton.Enable = false;
                this.PreviousPlayButton.Enable = false;
            }
        }

        private void RefreshReadyState(bool isReady)
        {
            // Stores the flag and then toggles each control from it; every control listed here is
            // enabled exactly when the player is not ready.
            this.playerIsReady = isReady;

            this.StartBattleLabel.Visible = !this.playerIsReady;
            this.StartBattleReadyLabel.Visible = this.playerIsReady;
            this.StartBattleButton.Enable = !this.playerIsReady;
            this.StartBattleButton.AgeTooltip.Content = this.playerIsReady ? global::Gui.Localize("%NotificationBattleSetupReadyDescription") : global::Gui.Localize("%NotificationBattleSetupStartButtonDescription");
            // ReplayFeedback visibility is set in OnBeginShow from Encounter.CanBeReplayed; when
            // it is visible, a replay note is appended to whichever start tooltip was chosen
            // above.
            if (this.ReplayFeedback.Visible)
            {
                this.StartBattleButton.AgeTooltip.Content = this.StartBattleButton.AgeTooltip.Content + "\n" + global::Gui.Localize("%NotificationBattleSetupStartButtonDescriptionReplayable");
            }

            // Ready starts the ready icon's modifiers; not ready pauses each modifier item and
            // jumps it to its end state, so the icon does not stay part way through an animation.
            if (this.playerIsReady)
            {
                this.StartBattleReadyIconModifier.StartModifiers(true);
            }
            else
            {
                foreach (AgeModifierItem modifierItem in this.StartBattleReadyIconModifier.ModifierItems)
                {
                    modifierItem.PauseAnimation();
                    modifierItem.ResetToEnd(noCallbacksCall: false);
                }
            }

            this.StartBattleReadyIconModifier.AgeTransform.Visible = this.playerIsReady;
            this.StartBattleIcon.Visible = !this.playerIsReady;

            // Leader Control.
            this.MoveReinforcementDown.Enable = !this.playerIsReady;
            this.MoveReinforcementUp.Enable = !this.playerIsReady;
            this.PlayGroup.Enable = !this.playerIsReady;

            // Navigation
            this.NextNotificationButton.Enable = !this.playerIsReady;
            this.PreviousNotificationButton.Enable = !this.playerIsReady;
            this.MinimizeButton.Enable = !this.playerIsReady;
            this.ShowLocationButton.Enable = !this.playerIsReady;
            this.AdvancedPlayButton.Enable = !this.playerIsReady;
            this.WatchBattleToggle.Enable = !this.playerIsReady;
            this.NextPlayButton.Enable = !this.playerIsReady;
            this.PreviousPlayButton.Enable = !this.playerIsReady;
            this.RetreatButton.Enable = !this.playerIsReady;

            // The timer gauge shows only while the player is not ready and the setup is time
            // limited.
            this.TimerGauge.Visible = !this.playerIsReady && this.NotificationBattleSetup.IsTimeLimited;
            // The retreat button is hidden, not just disabled, once the player is ready.
            this.RetreatButton.Visible = !this.playerIsReady;
        }

        #endregion.

        #region Gui Callbacks
        private void OnPreviousPlayCb()
        {
            // Steps back with wraparound by adding count minus one before the modulo: with 4
            // plays, index 0 becomes (0 + 3) % 4 = 3 and index 2 becomes 1.
            this.SelectedPlayIndex = (this.SelectedPlayIndex + (this.MaxPlayIndex - 1)) % this.MaxPlayIndex;
            // The setter has already rebound the card; Dirty still schedules a full refresh so the
            // panels and gauge follow the new play.
            this.Dirty = true;

            global::Gui.PlaySound(0x8ce3092d);
        }

        private void OnNextPlayCb()
        {
            // Steps forward with wraparound: with 4 plays, index 3 becomes (3 + 1) % 4 = 0.
            this.SelectedPlayIndex = (this.SelectedPlayIndex + 1) % this.MaxPlayIndex;
            this.Dirty = true;

            global::Gui.PlaySound(0x8ce3092d);
        }

        private void OnAdvancedPlayCb(GameObject obj)
        {
            // The modal window is opened only when both a setup and a play exist; this
            // notification is toggled off first and the modal receives the same setup object.
            if (this.NotificationBattleSetup != null && this.SelectedPlay != null)
            {
                global::Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
                var advancedEncounterPlayModalWindow = global::Gui.GuiService.GetWindow<AdvancedEncounterPlayModalWindow>();
                advancedEncounterPlayModalWindow.NotificationBattleSetup = this.NotificationBattleSetup;
                global::Gui.GuiService.ShowWindow(advancedEncounterPlayModalWindow);
            }

            // The usage notification is sent whenever the service exists, even when the modal was
            // not opened because no play was selected.
            var prismGameService = Services.GetService<IPrismGameService>();
            if (prismGameService != null)
            {
                prismGameService.Notify(PrismDataType.BattleUsedAdvancedSetup, null, this.Encounter);
            }
        }

        private void OnSwitchWatchBattleCb(GameObject obj = null)
        {
            // Persists the toggle's current state under WatchSpaceBattleToggleRegistryPath;
            // Refresh still reads the displayed state from the notification.
            Cyrotor.Unity.Framework.Application.Registry.SetValue(WatchSpaceBattleToggleRegistryPath, this.WatchBattleToggle.State);
            global::Gui.PlaySound(0x60f88a18);
        }

        private void OnStartBattleCb(GameObject obj)
        {
            // The setup-modified handlers are detached before the battle starts, so setup changes
            // raised from this point on no longer set Dirty.
            for (int i = 0; i < this.Encounter.Groups.Length; i++)
            {
                this.Encounter.Groups[i].OnSetupModified -= this.EncounterGroup_OnSetupModified;
            }

            // The window is marked ready locally before the notification is asked to start the
            // battle, locking the controls right away.
            this.RefreshReadyState(isReady: true);
            this.NotificationBattleSetup.StartBattle();
            global::Gui.PlaySound(0x6a77a103);
        }

        private void OnRetreatCb(GameObject obj = null)
        {
            // Stays null when retreat needs no confirmation; a non-null key routes through a
            // confirmation box.
            StaticString messageBoxLocalizationKey = null;

            // Starts true and turns false as soon as any scanned ship has more than 60% health; it
            // also stays true when the player has no fleets in the group.
            bool forceRetreatPop = true;
            List<Fleet> concernedFlotillas = new List<Fleet>();
            EncounterGroup encounterGroupByEmpireIndex = this.Encounter.GetGroupByEmpireIndex(global::Gui.PlayerEmpire.Index);
            // Walks every contender and garrison of the player's group, handling only garrisons
            // that are fleets owned by the player empire.
            for (int i = 0; i < encounterGroupByEmpireIndex.Setup.ContenderSetups.Count; i++)
            {
                EncounterContenderSetup encounterContenderSetup = encounterGroupByEmpireIndex.Setup.ContenderSetups[i];
                for (int j = 0; j < encounterContenderSetup.GarrisonSetups.Count; j++)
                {
                    Fleet fleet = encounterContenderSetup.GarrisonSetups[j].Garrison as Fleet;
                    if (fleet != null)
                    {
                        if (fleet.Empire == global::Gui.PlayerEmpire)
                        {
                            // The loop stops scanning ships once one healthy ship is found,
                            // because the flag cannot turn back to true.
                            for (int k = 0; k < fleet.Ships.Count && forceRetreatPop; k++)
                            {
                                Ship ship = fleet.Ships[k];
                                // For example, 50 of 100 health gives 0.5, which does not count as
                                // healthy, while 70 of 100 gives 0.7, which clears
                                // forceRetreatPop.
                                float healthRatio = ship.Health / ship.MaximumHealth;
                                if (healthRatio > 0.6f)
                                {
                                    forceRetreatPop = false;
                                }
                            }

                            GameNode orbit = fleet.Position.GetOrbit();
                            // The best escape node is looked up from the fleet's current orbit;
                            // the two branches below handle a missing node and an unknown node.
                            GameNode bestEscapeNodeForFleet = EncounterGarrison.GetBestEscapeNodeForFleet(fleet, orbit);
                            if (bestEscapeNodeForFleet == null)
                            {
                                // Without an escape node, the fleet is recorded if any link from
                                // its orbit touches a node the player empire has not discovered;
                                // only the first such link matters because of the break.
                                for (int l = 0; l < orbit.Links.Count; l++)
                                {
                                    Link link = orbit.Links[l];
                                    if (link.ExtremityNode1.Visibility[global::Gui.PlayerEmpire] == EntityVisibility.Layer.Unknown || link.ExtremityNode2.Visibility[global::Gui.PlayerEmpire] == EntityVisibility.Layer.Unknown)
                                    {
                                        concernedFlotillas.Add(fleet);
                                        break;
                                    }
                                }

                                // The no-retreat message is chosen only while the concerned list
                                // is still empty; later fleets can overwrite the key chosen for an
                                // earlier one.
                                if (concernedFlotillas.Count == 0)
                                {
                                    messageBoxLocalizationKey = BattleSetupNotificationWindow.NoRetreatPossibleLocalizationKey;
                                }
                            }
                            else
                            {
                                // An escape node exists but is unknown to the player empire, so
                                // the unknown-retreat message is used.
                                EntityVisibility.Layer layer = bestEscapeNodeForFleet.Visibility[global::Gui.PlayerEmpire];
                                if (layer == EntityVisibility.Layer.Unknown)
                                {
                                    messageBoxLocalizationKey = BattleSetupNotificationWindow.UnknownRetreatLocalizationKey;
                                }
                            }
                        }
                    }
                }
            }

            // Applied after the scan, so the all-destroyed message replaces any key set for
            // individual fleets.
            if (forceRetreatPop)
            {
                messageBoxLocalizationKey = BattleSetupNotificationWindow.RetreatAllFleetsDestroyedLocalizationKey;
            }

            if (messageBoxLocalizationKey != null)
            {
                // OnRetreatValidated receives the player's answer and retreats only on Ok.
                global::Gui.GuiService.ShowMessage(messageBoxLocalizationKey, MessageBoxType.IMPORTANT, this.OnRetreatValidated, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
            }
            else
            {
                // With nothing to warn about, the window is marked ready and the validation
                // handler is called directly with a synthetic Ok result, skipping the message box.
                this.RefreshReadyState(isReady: true);
                this.OnRetreatValidated(null, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
            }
        }

        private void OnRetreatValidated(object sender, MessageBoxResultEventArgs e)
        {
            // Any result other than Ok leaves the setup untouched and keeps the handlers attached.
            if (e.Result == MessageBoxResult.Ok)
            {
                // As in OnStartBattleCb, the setup-modified handlers are detached before the
                // notification retreats.
                for (int i = 0; i < this.Encounter.Groups.Length; i++)
                {
                    this.Encounter.Groups[i].OnSetupModified -= this.EncounterGroup_OnSetupModified;
                }

                this.NotificationBattleSetup.Retreat();
                global::Gui.PlaySound(0xa7e4873c);
            }
        }

        #endregion.

        #region Notification Callbacks..
        private void OnApplyHighDefinition(float scale)
        {
            // A scale change only marks the window dirty, so the next refresh redraws it at the
            // new scale.
            this.Dirty = true;
        }

        private void EncounterGroup_OnSetupModified()
        {
            // Shared by every group's OnSetupModified; it only sets Dirty, so several changes in
            // one frame lead to a single refresh.
            this.Dirty = true;
        }

        private void Encounter_StateChanged(object sender, EncounterStateChangedEventArgs e)
        {
            // Any encounter state change just schedules a refresh.
            this.Dirty = true;
        }

        /// <summary>
        /// Hands the tutorial disabler the advanced play button and its tooltip, and reapplies the
        /// ready lock so a tutorial refresh cannot re-enable the button once the player is ready.
        /// </summary>
        private void DisablerTarget_RefreshEnable(out AgeTransform target, out AgeTooltip tooltip)
        {
            target = this.AdvancedPlayButton;
            tooltip = this.AdvancedPlayButton.AgeTooltip;
            this.AdvancedPlayButton.Enable = !this.playerIsReady;
        }

        #endregion.
    }

    /// <summary>
    /// Shows the colony bonus effects of a constellation whose owner changed, with a title that
    /// depends on whether the player gained or lost control.
    /// </summary>
    public class ConstellationEventNotificationWindow : InformationNotificationWindow
    {
        [SerializeField]
        public AgeTransform ConstellationDescriptionGroup = null;

        [SerializeField]
        public AgePrimitiveLabel ConstellationEffectTitle = null;

        [SerializeField]
        public GuiEffectMapper EffectMapper = null;

        #region Properties
        /// <summary>
        /// The as-cast yields null when the window shows another kind of notification; OnBeginShow
        /// asserts it is present.
        /// </summary>
        public NotificationConstellationOwnerChanged NotificationConstellationOwnerChanged
        {
            get
            {
                return this.GuiNotification as NotificationConstellationOwnerChanged;
            }
        }

        #endregion.Properties

        #region Gui Callbacks.
        protected override void OnBeginShow(bool instant)
        {
            // The base show runs first, then the constellation's effects are loaded; OnEndHide
            // unloads them after the base hide.
            base.OnBeginShow(instant);
            global::Gui.AssertNotNull(this.NotificationConstellationOwnerChanged);
            this.Bind(this.NotificationConstellationOwnerChanged.Constellation);
        }

        protected override void OnEndHide()
        {
            base.OnEndHide();
            this.Unbind();
        }

        protected override void Refresh()
        {
            base.Refresh();
            // Places this group just above the description group: a description 80 px high with a
            // 12 px bottom margin gives a bottom margin of 92 here.
            this.ConstellationDescriptionGroup.PixelMarginBottom = this.DescriptionGroup.Height + this.DescriptionGroup.PixelMarginBottom;
            // PlayerLostControl chooses between the lost and the gained effects titles.
            this.ConstellationEffectTitle.Text = this.NotificationConstellationOwnerChanged.PlayerLostControl ? global::Gui.Localize("%NotificationConstellationOwnerChangedEffectsLostTitle") : global::Gui.Localize("%NotificationConstellationOwnerChangedEffectsGainedTitle");
        }

        private void Bind(Constellation constellation)
        {
            // Looks through every ownership status the service holds and keeps the first whose
            // Constellation equals the given one (compared with ==).
            IConstellationStatusManagementService service = Services.GetService<IConstellationStatusManagementService>();
            global::Gui.AssertNotNull(service);
            IConstellationOwnershipStatus status = null;
            foreach (IConstellationOwnershipStatus ownershipStatus in service.ConstellationStatuses)
            {
                if (ownershipStatus.Constellation == constellation)
                {
                    status = ownershipStatus;
                    break;
                }
            }

            // A missing status is asserted; RefreshConstellationBonuses also checks for null and
            // then does nothing.
            global::Gui.AssertNotNull(status);
            this.RefreshConstellationBonuses(status);
        }

        private void Unbind()
        {
            this.EffectMapper.UnloadEffects();
        }

        private void RefreshConstellationBonuses(IConstellationOwnershipStatus constellationStatus)
        {
            if (constellationStatus != null)
            {
                SimulationDescriptor[] colonyBonusSimulationDescriptors = constellationStatus.ColonyBonusSimulationDescriptors;
                // Effects are parsed and loaded only when there is at least one colony bonus
                // descriptor, so an empty array leaves the mapper as it was.
                if (colonyBonusSimulationDescriptors.Length > 0)
                {
                    var colonyBonusEffects = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
                    var simulationEffectParser = new SimulationEffectParser();
                    // Descriptors are parsed in the context of the ClassColonizedStarSystem class,
                    // then placed in the mapper with top set and bottom unset.
                    simulationEffectParser.ParseSimulationDescriptors(
                        constellationStatus.ColonyBonusSimulationDescriptors,
                        ref colonyBonusEffects,
                        "ClassColonizedStarSystem",
                        null,
                        null);
                    this.EffectMapper.LoadEffects(colonyBonusEffects, top: true, bottom: false, put: true);
                }
            }
        }

        #endregion.
    }

    /// <summary>
    /// Lists each construction named in the notification as one line bound to its context entity
    /// and constructible definition.
    /// </summary>
    public class ConstructionCompletedNotificationWindow : NotificationWindow
    {
        #region Public Members.
        [SerializeField]
        public Transform CompletedConstructionLinePrefab = null;

        [SerializeField]
        public AgeTransform CompletedConstructionLinesTable = null;

        [SerializeField]
        public AgeTransform ContentContainer = null;

        [SerializeField]
        public float MaxMainContainerHeight = 0f;

        #endregion

        #region Private Members.
        /// <summary>
        /// Weak reference to the entity repository, assigned once the service is available after
        /// game creation and dropped when the game is released.
        /// </summary>
        private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

        #endregion Private Members.

        #region Properties.
        private NotificationConstructionsCompleted NotificationConstructionsCompleted { get; set; }

        #endregion Properties.

        #region NotificationActor Callbacks.
        protected override IEnumerator OnGameCreated()
        {
            yield return base.OnGameCreated();

            // Waits for the base setup, then for the repository service, and stores a weak
            // reference to it; Refresh resolves context GUIDs through it.
            yield return global::Gui.WaitForServiceThenAssignWeakRef<IGameEntityRepositoryService>(serviceWeakRef => this.gameEntityRepository = serviceWeakRef);
        }

        protected override void OnGameReleasing()
        {
            this.gameEntityRepository = null;

            base.OnGameReleasing();
        }

        #endregion NotificationActor Callbacks.

        #region Refresh Methods.
        protected override void Refresh()
        {
            base.Refresh();

            // The notification is cast again on every refresh and asserted present before its list
            // is read.
            this.NotificationConstructionsCompleted = this.GuiNotification as NotificationConstructionsCompleted;
            global::Gui.AssertNotNull(this.NotificationConstructionsCompleted);

            // Compute the number of completed construction lines.
            this.CompletedConstructionLinesTable.ReserveChildren(this.NotificationConstructionsCompleted.ConstructionsCompleted.Count, this.CompletedConstructionLinePrefab, "CompletedConstructionLine");
            this.CompletedConstructionLinesTable.RefreshChildrenIList(this.NotificationConstructionsCompleted.ConstructionsCompleted, this.BindCompletedConstructionLine);
            this.CompletedConstructionLinesTable.ArrangeChildren(false);

            this.ContentContainer.ArrangeChildren(false);
        }

        private void BindCompletedConstructionLine(AgeTransform tableItem, NotificationConstructionsCompleted.ConstructionCompleted constructionCompleted, int index)
        {
            ConstructionCompletedNotificationLine constructionCompletedNotificationLine = tableItem.GetComponent<ConstructionCompletedNotificationLine>();
            if (constructionCompletedNotificationLine != null)
            {
                IGameEntity constructionContext;
                // A line is bound only when both the context entity and the constructible name
                // resolve; otherwise it is unbound and hidden, so unresolved entries leave no
                // visible line.
                if (this.gameEntityRepository.Target.TryGetValue(constructionCompleted.ContextGUID, out constructionContext))
                {
                    IConstructible constructible = null;
                    if (Services.GetService<IConstructibleRepositoryService>().TryGetValue(constructionCompleted.ConstructibleName, out constructible))
                    {
                        constructionCompletedNotificationLine.Bind(constructionContext, constructible, this.gameObject);
                        constructionCompletedNotificationLine.RefreshContent();
                    }
                    else
                    {
                        constructionCompletedNotificationLine.Unbind();
                        constructionCompletedNotificationLine.AgeTransform.Visible = false;
                    }
                }
                else
                {
                    constructionCompletedNotificationLine.Unbind();
                    constructionCompletedNotificationLine.AgeTransform.Visible = false;
                }
            }
        }

        #endregion Refresh Methods.

        #region Notification Callbacks.
        /// <summary>
        /// Opens the management view for the system's node and then closes this notification.
        /// </summary>
        private void OnSelectSystemCb(ColonizedStarSystem colonizeStarSystem)
        {
            global::Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(colonizeStarSystem.Node.GUID);
            global::Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        }

        /// <summary>
        /// Only sets Dirty, so the list is rebuilt on the next refresh.
        /// </summary>
        private void OnSystemStateChanged()
        {
            this.Dirty = true;
        }

        #endregion Notification Callbacks.
    }

    /// <summary>
    /// Lists the player's star systems whose construction queue is still empty, and dismisses
    /// itself when none remain.
    /// </summary>
    public class ConstructionQueueEmptyNotificationWindow : NotificationWindow
    {
        #region Public Members.
        [SerializeField]
        public Transform ConstructionQueueEmptyLinePrefab = null;

        [SerializeField]
        public AgeTransform ConstructionQueueEmptyLinesTable = null;

        [SerializeField]
        public float MaxMainContainerHeight = 0f;

        #endregion

        #region Private Members.
        private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

        /// <summary>
        /// Systems resolved from the notification's GUIDs; rebuilt on every refresh and cleared
        /// when the game is released.
        /// </summary>
        private List<ColonizedStarSystem> privateStarSystemList = new List<ColonizedStarSystem>();

        #endregion Private Members.

        #region Properties.
        private NotificationConstructionQueueEmpty NotificationConstructionQueueEmpty { get; set; }

        #endregion Properties.

        #region NotificationActor Callbacks.
        protected override IEnumerator OnGameCreated()
        {
            // Waits until game is created.
            yield return base.OnGameCreated();

            // Same deferred lookup as the completed-construction window: the weak repository
            // reference is assigned once the service exists.
            yield return global::Gui.WaitForServiceThenAssignWeakRef<IGameEntityRepositoryService>(serviceWeakRef => this.gameEntityRepository = serviceWeakRef);
        }

        protected override void OnGameReleasing()
        {
            this.privateStarSystemList.Clear();
            this.gameEntityRepository = null;

            base.OnGameReleasing();
        }

        protected override void OnBeginShow(bool instant)
        {
            base.OnBeginShow(instant);
            // Forces an immediate refresh after the base show so the table is filled before
            // OnEndShow counts visible lines.
            this.RefreshNow();
        }

        protected override void OnEndShow()
        {
            base.OnEndShow();
            // When no line is visible once showing ends, the notification dismisses itself.
            if (this.ConstructionQueueEmptyLinesTable.GetVisibleChildrenCount() == 0)
            {
                this.OnDismissCb();
            }
        }

        #endregion NotificationActor Callbacks.

        #region Refresh Methods.
        protected override void Refresh()
        {
            base.Refresh();

            // The notification is cast again on every refresh and asserted present.
            this.NotificationConstructionQueueEmpty = this.GuiNotification as NotificationConstructionQueueEmpty;
            global::Gui.AssertNotNull(this.NotificationConstructionQueueEmpty);

            IGameEntity emptyOne;
            // A missing empire is only logged; building the list continues either way.
            if (!this.gameEntityRepository.Target.TryGetValue(this.NotificationConstructionQueueEmpty.EmpireGUID, out emptyOne))
            {
                global::Gui.LogError("No Empire found with GUID : {0}", this.NotificationConstructionQueueEmpty.EmpireGUID);
            }

            // The list is rebuilt from scratch; GUIDs that do not resolve are skipped, and an
            // entity that is not a colonized star system is added as null, which the binder then
            // unbinds.
            this.privateStarSystemList.Clear();

            for (int i = 0; i < this.NotificationConstructionQueueEmpty.StarSystemGUIDs.Count; i++)
            {
                IGameEntity buffStarSysten;
                if (this.gameEntityRepository.Target.TryGetValue(this.NotificationConstructionQueueEmpty.StarSystemGUIDs[i], out buffStarSysten))
                {
                    this.privateStarSystemList.Add(buffStarSysten as ColonizedStarSystem);
                }
            }

            // Compute the number of empty system queues.
            this.ConstructionQueueEmptyLinesTable.ReserveChildren(this.privateStarSystemList.Count, this.ConstructionQueueEmptyLinePrefab, "EmptySystemQueueLine");
            // One line is reserved per resolved system, and each one is bound by the method below
            // before the table is arranged.
            this.ConstructionQueueEmptyLinesTable.RefreshChildrenIList(this.privateStarSystemList, this.BindConstructionQueueEmptyLine);
            this.ConstructionQueueEmptyLinesTable.ArrangeChildren(false);
        }

        private void BindConstructionQueueEmptyLine(AgeTransform tableItem, ColonizedStarSystem colonizedStarSystem, int index)
        {
            // A missing table item is skipped; a missing line component leaves the item untouched.
            if (tableItem == null)
            {
                return;
            }

            ConstructionQueueEmptyNotificationLine constructionQueueEmptyNotificationLine = tableItem.GetComponent<ConstructionQueueEmptyNotificationLine>();
            if (constructionQueueEmptyNotificationLine != null)
            {
                // The line is bound only when the system has an empire, the empire's industry
                // agency has a queue for it, and that queue has no pending constructions; every
                // other case falls through to Unbind.
                if (colonizedStarSystem != null && colonizedStarSystem.Empire != null)
                {
                    DepartmentOfIndustry agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
                    global::Gui.AssertNotNull(agency);
                    // The queue is looked up again during binding, so a system whose queue was
                    // filled after the notification was sent is unbound here.
                    ConstructionQueue constructionQueue = agency.GetConstructionQueue(colonizedStarSystem);
                    if (constructionQueue != null)
                    {
                        if (constructionQueue.PendingConstructions != null)
                        {
                            if (constructionQueue.PendingConstructions.Count == 0)
                            {
                                constructionQueueEmptyNotificationLine.Bind(colonizedStarSystem, this.gameObject);
                                constructionQueueEmptyNotificationLine.RefreshContent();

                                return;
                            }
                        }
                    }
                }

                // Reached for null systems, systems without an empire, missing queues or queues
                // with pending work.
                constructionQueueEmptyNotificationLine.Unbind();
            }
        }

        #endregion Refresh Methods.

        #region Notification Callbacks.
        /// <summary>
        /// Opens the management view for the chosen system's node and then closes this
        /// notification.
        /// </summary>
        private void OnSelectSystemCb(ColonizedStarSystem colonizedStarSystem)
        {
            global::Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(colonizedStarSystem.Node.GUID);
            global::Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        }

        #endregion Notification Callbacks.
    }
}
