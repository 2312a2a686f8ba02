/*
 * Shows the loading screen for a battle between two encounter groups. On show it treats the group
 * led by the player's empire as the player side and puts it on the left, with the other group on
 * the right. It then binds the info panels, play cards, power gauge and 3D scene, and subscribes
 * to contender, galaxy-encounter and global progress events. Those event handlers only mark the
 * window dirty, so caption and blink changes happen in Refresh. The progress bar eases toward the
 * reported progress every frame, and OnBeginHide removes every subscription that OnBeginShow adds.
 */
using System;
using static Cyrotor.Diagnostics;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using SimulationModifierDescriptors = Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public class BattleLoadingWindow : GuiWindow, ISelectedEncounterPlayProvider
{
    /// <summary>
    /// Progress gained per second by the displayed bar, in the same 0–1 units as the progress value
    /// (the bar shows 100 times it). At 60 fps a frame adds about 2 × 0.0167 ≈ 0.033.
    /// </summary>
    private const float Speed = 2f;

    public UnityEngine.Transform BattlePlayCardPrefab;

    public AgePrimitiveLabel BattleTitle;

    public BattleGroupInfoPanel LeftBattleGroupInfoPanel;

    public BattleGroupInfoPanel RightBattleGroupInfoPanel;

    public BattlePowerGauge BattlePowerGauge;

    public AgeTransform LeftPlayCardContainer;

    public AgeTransform RightPlayCardContainer;

    public AgePrimitiveLabel Caption;

    public AgeTransform ProgressValue;

    public AgeTransform Container3D;

    public EncounterPlayScreen3D EncounterPlayScreen3D;

    public AgeModifierSet BlinkModifier;

    public AgePrimitiveLabel FightersStanceRatioLabel;

    /// <summary>
    /// Caption that UpdateProgressBar saw last; a different caption restarts the displayed bar from
    /// zero.
    /// </summary>
    private string lastCaption = string.Empty;

    /// <summary>
    /// Leader of the player's group. Its StateChanged is subscribed while the window is shown, and
    /// Refresh only touches caption and blink state when it is set.
    /// </summary>
    private EncounterContender localContender;

    /// <summary>
    /// Displayed progress, which SpecificUpdate moves toward the reported progress and never lets
    /// exceed it.
    /// </summary>
    private float currentProgress;

    private float lastProgress;

    private BattlePlayCard leftPlayCard;

    private BattlePlayCard rightPlayCard;

    /// <summary>
    /// Must be set by the caller before the window is shown; OnBeginShow asserts it and reads its
    /// groups and arena.
    /// </summary>
    public Encounter Encounter { get; set; }

    public GalaxyEncounter GalaxyEncounter { get; set; }

    /// <summary>
    /// Player and enemy groups are assigned in OnBeginShow, so the GUID and play-definition
    /// properties below fail with a null reference if read before the first show.
    /// </summary>
    public EncounterGroup PlayerEncounterGroup { get; set; }

    public EncounterGroup EnemyEncounterGroup { get; set; }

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

    public GuiBattleGarrison LeftGuiBattleGarrison { get; private set; }

    public GuiBattleGarrison RightGuiBattleGarrison { get; private set; }

    /// <summary>
    /// When true, Refresh keeps the current caption instead of switching to the "battle finished"
    /// text; every show resets it to false.
    /// </summary>
    public bool ForbidCaptionTextRefresh { get; set; }

    /// <summary>
    /// Created on first access inside its container, placed at the container origin, then reused on
    /// every later show.
    /// </summary>
    private BattlePlayCard LeftPlayCard
    {
        get
        {
            if (this.leftPlayCard == null)
            {
                this.leftPlayCard = this.LeftPlayCardContainer.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "LeftPlayCard");
                this.leftPlayCard.AgeTransform.X = 0f;
                this.leftPlayCard.AgeTransform.Y = 0f;
            }

            return this.leftPlayCard;
        }
    }

    private BattlePlayCard RightPlayCard
    {
        get
        {
            if (this.rightPlayCard == null)
            {
                this.rightPlayCard = this.RightPlayCardContainer.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "LeftPlayCard");
                this.rightPlayCard.AgeTransform.X = 0f;
                this.rightPlayCard.AgeTransform.Y = 0f;
            }

            return this.rightPlayCard;
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.ForbidCaptionTextRefresh = false;
        // Starts the 3D container's show modifiers; OnBeginHide runs them backwards unless the
        // hide is instant.
        this.Container3D.StartAllModifiers(true);

        Gui.AssertNotNull(this.Encounter);

        // Need to have the title during loading
        GameNode orbit = this.Encounter.Arena.Orbit;

        Gui.AssertNotNull(orbit);
        this.BattleTitle.Text = Gui.Localize("%NotificationBattleSetupTitleFormat", orbit.LocalizedName);

        // The first caption comes from the GUI element registered under this window's type name.
        LoadingWindowGuiElement loadingWindowGuiElement = Gui.GetGuiElement(this.GetType().ToString()) as LoadingWindowGuiElement;
        Gui.AssertNotNull(loadingWindowGuiElement);
        this.Caption.Text = loadingWindowGuiElement.Title;

        // Drops any subscription left on a previous contender so the same handler is not attached
        // twice when the loop below re-subscribes.
        if (this.localContender != null)
        {
            this.localContender.StateChanged -= this.EncounterContender_StateChanged;
        }

        // Load progess
        this.currentProgress = 0;
        // The progress source is static, so this handler stays attached until OnBeginHide removes
        // it.
        Progress.ProgressChange += this.Progress_ProgressChange;

        int playerGroupIndex = 0;
        int enemyGroupIndex = 0;
        // Keeps the last group whose leader belongs to the player's empire. If none matches, group
        // 0 is used as the player side and no contender is subscribed.
        for (int i = 0; i < this.Encounter.Groups.Length; i++)
        {
            if (this.Encounter.Groups[i].Leader.Empire == Gui.PlayerEmpire)
            {
                playerGroupIndex = i;

                this.localContender = this.Encounter.Groups[i].Leader;
                this.localContender.StateChanged += this.EncounterContender_StateChanged;
            }
        }

        if (this.GalaxyEncounter != null)
        {
            this.GalaxyEncounter.StateChanged += this.GalaxyEncounter_StateChanged;
        }

        // Assumes a two-sided encounter: player at 0 gives enemy 1, and any other player index
        // gives enemy 0 (player 1 → enemy 0).
        enemyGroupIndex = (playerGroupIndex == 0) ? 1 : 0;

        this.PlayerEncounterGroup = this.Encounter.Groups[playerGroupIndex];
        this.EnemyEncounterGroup = this.Encounter.Groups[enemyGroupIndex];

        this.LeftBattleGroupInfoPanel.Bind(this.PlayerEncounterGroup);
        this.RightBattleGroupInfoPanel.Bind(this.EnemyEncounterGroup);
        this.LeftBattleGroupInfoPanel.RefreshNow();
        this.RightBattleGroupInfoPanel.RefreshNow();
        this.LeftBattleGroupInfoPanel.Show(true);
        this.RightBattleGroupInfoPanel.Show(true);

        this.LeftGuiBattleGarrison = this.CreateBattleGarrison(this.PlayerEncounterGroup.Leader);
        this.RightGuiBattleGarrison = this.CreateBattleGarrison(this.EnemyEncounterGroup.Leader);

        // The third argument is true once the encounter is no longer in its initial execution.
        this.BattlePowerGauge.Refresh(this.PlayerEncounterGroup, this.EnemyEncounterGroup, this.Encounter.IsInitialExecution == false, false);

        // Each card gets its own group's play and empire, the opposing empire, and its own
        // flotilla setups.
        this.LeftPlayCard.Bind(
            this,
            new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.PlayerEncounterGroup.PlayDefinition)),
            this.PlayerEncounterGroup.Leader.Empire,
            false,
            false,
            0,
            null,
            this.EnemyEncounterGroup.Leader.Empire,
            this.PlayerEncounterGroup.Setup.FlotillaSetups);

        this.RightPlayCard.Bind(
            this,
            new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.EnemyEncounterGroup.PlayDefinition)),
            this.EnemyEncounterGroup.Leader.Empire,
            false,
            false,
            0,
            null,
            this.PlayerEncounterGroup.Leader.Empire,
            this.EnemyEncounterGroup.Setup.FlotillaSetups);

        // Reads PlayerEncounterGroup and SelectedPlayerPlayDefinition, so it must run after the
        // groups are assigned above.
        this.RefreshFightersStanceRatio();

        this.EncounterPlayScreen3D.AgeTransform.Visible = true;
        this.EncounterPlayScreen3D.OnShow(this, this.PlayerEncounterGroup, this.EnemyEncounterGroup, true, "BattleLoading");
        this.RefreshNow();
    }

    /// <summary>
    /// Refreshes again once the show transition is over.
    /// </summary>
    protected override void OnEndShow()
    {
        base.OnEndShow();
        this.RefreshNow();
    }

    protected override void OnBeginHide(bool instant)
    {
        if (this.GalaxyEncounter != null)
        {
            this.GalaxyEncounter.StateChanged -= this.GalaxyEncounter_StateChanged;
        }

        if (this.localContender != null)
        {
            this.localContender.StateChanged -= this.EncounterContender_StateChanged;
        }

        this.localContender = null;

        Progress.ProgressChange -= this.Progress_ProgressChange;

        this.LeftBattleGroupInfoPanel.Unbind();
        this.RightBattleGroupInfoPanel.Unbind();
        this.LeftBattleGroupInfoPanel.Hide(true);
        this.RightBattleGroupInfoPanel.Hide(true);

        // An instant hide skips the reverse 3D animation; the base hide runs only after all
        // unsubscribing and panel hiding is done.
        if (!instant)
        {
            this.Container3D.StartAllModifiers(false);
        }

        base.OnBeginHide(instant);
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        if (this.EncounterPlayScreen3D != null)
        {
            this.EncounterPlayScreen3D.OnHide();
        }
    }

    /// <summary>
    /// GalaxyEncounter is read without a null check here whenever a local contender exists.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        if (this.localContender != null)
        {
            string captionText;

            // The caption switches only while the galaxy encounter waits for the player and the
            // localization key resolves; otherwise it is left unchanged.
            if (!this.ForbidCaptionTextRefresh
                && (this.GalaxyEncounter.State == GalaxyEncounter.GalaxyEncounterState.LoadingWaitForPlayer)
                && Gui.TryLocalize("%EncounterContenderStateLoadingBattleFinishedTitle", out captionText))
            {
                this.Caption.Text = captionText;
            }

            // The caption blinks during PrepareRunning. In any other state each blink item is
            // paused and the caption is set back to fully opaque.
            if (this.GalaxyEncounter.State == GalaxyEncounter.GalaxyEncounterState.PrepareRunning)
            {
                this.BlinkModifier.StartModifiers(true);
            }
            else
            {
                foreach (AgeModifierItem item in this.BlinkModifier.ModifierItems)
                {
                    item.PauseAnimation();
                    this.Caption.AgeTransform.Alpha = 1f;
                }
            }
        }

        if (this.EncounterPlayScreen3D != null)
        {
            this.EncounterPlayScreen3D.Refresh();
        }
    }

    /// <summary>
    /// Wraps every garrison of the contender and returns the last one that is not a reinforcement,
    /// or null if there are none. For example, [main, reinforcement] returns main.
    /// </summary>
    protected GuiBattleGarrison CreateBattleGarrison(EncounterContender contender)
    {
        GuiBattleGarrison playerGuiBattleGarrison = null;

        for (int garrisonIndex = 0; garrisonIndex < contender.Garrisons.Length; garrisonIndex++)
        {
            GuiBattleGarrison guiBattleGarrison = new GuiBattleGarrison(contender.Garrisons[garrisonIndex], contender.Group.Status, true, false);
            if (!guiBattleGarrison.IsReinforcement)
            {
                playerGuiBattleGarrison = guiBattleGarrison;
            }
        }

        return playerGuiBattleGarrison;
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();

        // Refreshing loading bar progress
        if (this.Visible && Progress.IsProgressing)
        {
            if (this.currentProgress != Progress.Current)
            {
                // Steps up, then is clamped to the reported value. Current 0.40, target 0.50,
                // deltaTime 0.02 gives 0.44 and a bar at 44%. If the target is lower, Min drops
                // straight to it.
                this.currentProgress += Speed * UnityEngine.Time.deltaTime;
                this.currentProgress = UnityEngine.Mathf.Min(Progress.Current, this.currentProgress);
            }

            this.ProgressValue.PercentRight = 100f * this.currentProgress;
        }
    }

    private void Progress_ProgressChange(object sender, EventArgs e)
    {
        this.UpdateProgressBar();
    }

    /// <summary>
    /// Runs on each progress change event. Resetting the displayed value to zero makes a new
    /// loading step animate from an empty bar.
    /// </summary>
    private void UpdateProgressBar()
    {
        // Reset when caption changed
        if (this.lastCaption != Progress.Caption)
        {
            this.currentProgress = 0f;
        }
        else if (this.lastProgress > Progress.Current)
        {
            this.currentProgress = 0f;
        }
        else if (this.lastProgress == 1f)
        {
            this.currentProgress = 0f;
        }

        this.lastCaption = Progress.Caption;
    }

    /// <summary>
    /// The label is shown only if some ship in the player's setup has more than zero fighter units
    /// and a play is selected. The offensive and defensive stance ratios are then summed over every
    /// single-value modifier estimated for that play with no enemy play given.
    /// </summary>
    private void RefreshFightersStanceRatio()
    {
        bool containsFighters = false;

        foreach (IEncounterShipRequestedData shipRequestData in this.PlayerEncounterGroup.Setup.GetShipsData())
        {
            if (shipRequestData.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount) > 0f)
            {
                containsFighters = true;
                break;
            }
        }

        this.FightersStanceRatioLabel.Visible = containsFighters && this.SelectedPlayerPlayDefinition != null;
        if (this.FightersStanceRatioLabel.Visible)
        {
            float offenseRatio = 0f;
            float defenseRatio = 0f;

            foreach (SimulationDescriptor simulationDescriptor in this.SelectedPlayerPlayDefinition.GetEstimatedModifiersFromEnemyPlay(null))
            {
                for (int index = 0; index < simulationDescriptor.SimulationModifierDescriptors.Length; index++)
                {
                    SimulationModifierDescriptors.SingleSimulationModifierDescriptor simulationModifierDescriptor = simulationDescriptor.SimulationModifierDescriptors[index] as SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
                    if (simulationModifierDescriptor == null)
                    {
                        // Other kinds of modifier descriptor carry no single value and are
                        // skipped.
                        continue;
                    }

                    if (simulationModifierDescriptor.TargetPropertyName == SimulationProperties.EncounterGroup.FightersWithOffensiveStanceRatio)
                    {
                        offenseRatio += simulationModifierDescriptor.ValueAsFloat;
                    }
                    else if (simulationModifierDescriptor.TargetPropertyName == SimulationProperties.EncounterGroup.FightersWithDefensiveStanceRatio)
                    {
                        defenseRatio += simulationModifierDescriptor.ValueAsFloat;
                    }
                }
            }

            this.FightersStanceRatioLabel.Text = Gui.Localize("%AdvancedPlayModalWindowFighterDistributionTitle", offenseRatio.ToString(0, true), defenseRatio.ToString(0, true));
        }
    }

    /// <summary>
    /// The handlers only mark the window dirty, which defers the caption and blink update to
    /// Refresh.
    /// </summary>
    private void EncounterContender_StateChanged(object sender, EncounterContenderStateChangedEventArgs e)
    {
        this.Dirty = true;
    }

    private void GalaxyEncounter_StateChanged(object sender, GalaxyEncounterStateChangedEventArgs args)
    {
        this.Dirty = true;
    }
}
