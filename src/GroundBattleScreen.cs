/*
 * Drives the on-screen presentation of a ground battle. Bind stores the battle and its report, and
 * showing the screen attaches it to the viewer of the current ground battle view level, binds the
 * two combatant cards and fills the introduction labels. Viewer events mark the screen dirty so
 * Refresh redraws the cards and, after a round's first hit or the bombardment-to-attack phase,
 * applies the cards' delayed damage. Speed buttons and shortcuts step the viewer's time scale
 * through TimeScaleThresholds. Hiding the screen unbinds the battle, which also detaches the event
 * handlers.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Session;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundBattleScreen : GuiWindow, Cyrotor.Unity.Input.IInputHandler
{
    public GroundBattleViewerCard LeftCard;

    public GroundBattleViewerCard RightCard;

    public AgeTransform IntroductionGroup;

    public AgeTransform SkipButton;

    public AgePrimitiveLabel IntroductionLocationLabel;

    public AgePrimitiveLabel IntroductionLeftEmpireNameLabel;

    public AgePrimitiveLabel IntroductionLeftStrategyNameLabel;

    public AgePrimitiveLabel IntroductionRightEmpireNameLabel;

    public AgePrimitiveLabel IntroductionRightStrategyNameLabel;

    public AgeTransform ConclusionGroup;

    public AgePrimitiveLabel ConclusionEndStatusTitle;

    public AgePrimitiveLabel ConclusionEndStatusSubTitle;

    [Header("TimeControl")]
    public AgePrimitiveLabel ResetButtonLabel;

    public AgeTransform SlowerButtonAgeTransform;

    public AgeTransform FasterButtonAgeTransform;

    /// <summary>
    /// Time scales the speed buttons step between. They are read as sorted ascending, since both
    /// step methods stop at the first threshold that fails their comparison. The first and last
    /// entries bound the range checked in RefreshTimeFlowGroup.
    /// </summary>
    public float[] TimeScaleThresholds;

    public AgeTooltip SlowerButtonTooltip;

    public AgeTooltip ResetButtonTooltip;

    public AgeTooltip FasterButtonTooltip;

    private GroundBattleViewer privateGroundBattleViewer;

    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// Set by viewer events that begin a new damage stage. Refresh consumes it to apply the cards'
    /// delayed damage once, then clears it.
    /// </summary>
    private bool emptyBars;

    /// <summary>
    /// True while the pointer is over the reset button, which makes its label read "=1" instead of
    /// the current scale.
    /// </summary>
    private bool isMouseInsideResetButton;
    /// <summary>
    /// Parallel stacks recording location, turn, attacker index and defender index for each bound
    /// battle. Bind pushes one entry to each stack and Unbind pops one from each, so all four keep
    /// the same length.
    /// </summary>
    private Stack<GameEntityGUID> locationStack = new Stack<GameEntityGUID>();

    private Stack<int> turnStack = new Stack<int>();

    private Stack<int> attackerStack = new Stack<int>();

    private Stack<int> defenderStack = new Stack<int>();

    public bool IsBinded { get; private set; }

    private GroundBattle GroundBattle { get; set; }

    private GroundBattleBattleReport BattleReport { get; set; }

    /// <summary>
    /// Setting this moves the three viewer event handlers from the old viewer to the new one, so
    /// assigning null in Unbind detaches them.
    /// </summary>
    private GroundBattleViewer GroundBattleViewer
    {
        get
        {
            return privateGroundBattleViewer;
        }
        set
        {
            if (privateGroundBattleViewer != null)
            {
                privateGroundBattleViewer.OnUnitAttack -= GroundBattleViewer_OnUnitAttack;
                privateGroundBattleViewer.OnRoundFirstUnitHit -= GroundBattleViewer_OnRoundFirstUnitHit;
                privateGroundBattleViewer.OnPhaseChanged -= GroundBattleViewer_OnPhaseChanged;
            }
            privateGroundBattleViewer = value;
            if (privateGroundBattleViewer != null)
            {
                privateGroundBattleViewer.OnUnitAttack += GroundBattleViewer_OnUnitAttack;
                privateGroundBattleViewer.OnRoundFirstUnitHit += GroundBattleViewer_OnRoundFirstUnitHit;
                privateGroundBattleViewer.OnPhaseChanged += GroundBattleViewer_OnPhaseChanged;
            }
        }
    }

    /// <summary>
    /// The player's empire always appears on the left, whichever side it fought on.
    /// </summary>
    private Empire LeftEmpire => Gui.PlayerEmpire;

    /// <summary>
    /// The player's opponent: the defender when the player attacked, otherwise the attacker.
    /// </summary>
    private Empire RightEmpire
    {
        get
        {
            Gui.AssertNotNull(GroundBattle);
            if (GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
            {
                return GroundBattle.DefenderEmpire;
            }
            return GroundBattle.AttackerEmpire;
        }
    }

    /// <summary>
    /// Makes the same choice as RightEmpire, but when the player defends it returns the attacker's
    /// displayed empire. The right card receives this alongside the real empire, and it names the
    /// right side in the introduction.
    /// </summary>
    private Empire DisplayedRightEmpire
    {
        get
        {
            Gui.AssertNotNull(GroundBattle);
            if (GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
            {
                return GroundBattle.DefenderEmpire;
            }
            return GroundBattle.DisplayedAttackerEmpire;
        }
    }

    /// <summary>
    /// Swaps the client state change handler between services, in the same way the
    /// GroundBattleViewer setter swaps its handlers.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return privateEndTurnService;
        }
        set
        {
            if (privateEndTurnService != null)
            {
                privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
            }
            privateEndTurnService = value;
            if (privateEndTurnService != null)
            {
                privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
            }
        }
    }

    /// <summary>
    /// Exit is always handled and closes the viewer. The speed actions are handled only while the
    /// skip button is visible and not fully transparent, which OnBeginShow prevents until OnEndShow
    /// reveals it. Anything else returns false so the input can pass on.
    /// </summary>
    public bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.Exit)
        {
            GroundBattleViewer.Exit(false);
            return true;
        }
        if (SkipButton.Visible && SkipButton.Alpha > 0f)
        {
            if (inputAction == InputAction.EncounterSpeedUp)
            {
                OnFasterButtonCb();
                return true;
            }
            if (inputAction == InputAction.EncounterSlowDown)
            {
                OnSlowerButtonCb();
                return true;
            }
            if (inputAction == InputAction.EncounterResetSpeed)
            {
                OnResetButtonCb();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Binding again first unbinds the previous battle. The end turn service must be available
    /// here, because its turn number is both logged and recorded.
    /// </summary>
    public void Bind(GroundBattle groundBattle, GroundBattleBattleReport report)
    {
        if (IsBinded)
        {
            Unbind();
        }
        Gui.AssertNotNull(groundBattle);
        GroundBattle = groundBattle;
        BattleReport = report;
        EndTurnService = Services.GetService<IEndTurnService>();
        IsBinded = true;

        //Step 1 - check if another ground battle was started previously
        if (locationStack.Count > 0)
        {
            // A leftover history entry means an earlier battle is still recorded. Both that battle
            // and the new one are described in the log and the error output.
            string error = string.Format("Error : trying to spawn a ground battle at location {0} at turn {1} from attacker {2} on defender {3}, while another ground battle was started at location {4} at turn {5}, from attacker {6} on defender {7}",
                groundBattle.DefenderColonizedStarSystemGUID, EndTurnService.Turn, groundBattle.AttackerEmpire.Index, groundBattle.DefenderEmpire.Index,
                locationStack.Peek(), turnStack.Peek(), attackerStack.Peek(), defenderStack.Peek());
            Jenkins.Log(error);
            Jenkins.Log("Registered at {0}:{1}:{2}:{3}", DateTime.Now.Hour.ToString("D2"), DateTime.Now.Minute.ToString("D2"), DateTime.Now.Second.ToString("D2"), DateTime.Now.Millisecond.ToString("D3"));
            Gui.LogError(error);
        }
        //Step 2 - Add to the history
        locationStack.Push(groundBattle.DefenderColonizedStarSystemGUID);
        // The current turn is pushed together with the location, attacker and defender indices so
        // that a later overlapping Bind can report this battle.
        turnStack.Push(EndTurnService.Turn);
        attackerStack.Push(groundBattle.AttackerEmpire.Index);
        defenderStack.Push(groundBattle.DefenderEmpire.Index);
    }

    /// <summary>
    /// Pops one history entry per stack and clears every reference; clearing the viewer and service
    /// through their setters removes the event handlers. Expects a matching Bind, since popping an
    /// empty Stack throws.
    /// </summary>
    public void Unbind()
    {
        //Step 1 - Pop from history
        locationStack.Pop();
        turnStack.Pop();
        attackerStack.Pop();
        defenderStack.Pop();

        EndTurnService = null;
        GroundBattle = null;
        BattleReport = null;
        GroundBattleViewer = null;
        IsBinded = false;
    }

    /// <summary>
    /// The result is read from the player's side of the report: the attacker's result when the
    /// player attacked, the defender's otherwise. Its enum name picks the GUI element, so
    /// DecisiveVictory looks up "EndBattleStatusDecisiveVictory".
    /// </summary>
    public void DisplayConclusion()
    {
        Game.AssertNotNull(ConclusionGroup);
        ConclusionGroup.Visible = true;
        GroundBattleResult opponentResult = ((GroundBattle.AttackerEmpire == LeftEmpire) ? BattleReport.GetOpponentResult(GroundBattleOpponent.Attacker) : BattleReport.GetOpponentResult(GroundBattleOpponent.Defender));
        ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement("EndBattleStatus" + opponentResult);
        ConclusionEndStatusTitle.Text = Gui.Localize(extendedGuiElement.Title);
        // The subtitle is shown only when the element has an alternate title and the result is not
        // a decisive victory over a pirate defender.
        bool isDecisiveVictoryOverPirates = opponentResult == GroundBattleResult.DecisiveVictory && GroundBattle.DefenderEmpire is PirateEmpire;
        ConclusionEndStatusSubTitle.Visible = !string.IsNullOrEmpty(extendedGuiElement.AltTitle) && !isDecisiveVictoryOverPirates;
        if (ConclusionEndStatusSubTitle.Visible)
        {
            ConclusionEndStatusSubTitle.Text = Gui.Localize(extendedGuiElement.AltTitle);
        }
        ConclusionGroup.StartAllModifiers(true, true);
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Null empires are only logged here; the checks below still decide whether the screen can
        // show.
        if (GroundBattle != null && (GroundBattle.AttackerEmpire == null || GroundBattle.DefenderEmpire == null))
        {
            if (GroundBattle.AttackerEmpire == null)
            {
                Jenkins.Log("Trying to show Battle ID {0} at {1}, but its attacker empire is null", GroundBattle.GUID, GroundBattle.DefenderColonizedStarSystemGUID);
            }
            if (GroundBattle.DefenderEmpire == null)
            {
                Jenkins.Log("Trying to show Battle ID {0} at {1}, but its defender empire is null", GroundBattle.GUID, GroundBattle.DefenderColonizedStarSystemGUID);
            }
            Jenkins.Log("Can be replayed: {0}", GroundBattle.CanBeReplayed);
        }
        // The viewer comes from the current ground battle view level. In any other view level the
        // screen hides itself and stops.
        if (Gui.GuiGameWindowService.CurrentGalaxyViewLevel is GalaxyViewLevel_GroundBattle)
        {
            GroundBattleViewer = (Gui.GuiGameWindowService.CurrentGalaxyViewLevel as GalaxyViewLevel_GroundBattle).GalaxyGroundBattle.Viewer;
        }
        else
        {
            Gui.LogError("Trying to show the GroundBattleScreen while not in the GalaxyViewLevel_GroundBattle.");
            Gui.GuiService.HideWindow(this, false);
            return;
        }
        // This check runs after the viewer lookup, so the viewer is already assigned when a
        // missing battle makes the screen hide.
        if (GroundBattle == null)
        {
            Gui.LogError("Trying to show the GroundBattleScreen while the GroundBattle object is null.");
            Gui.GuiService.HideWindow(this, false);
            return;
        }
        // Screens behind are hidden while this one shows; OnBeginHide shows them again.
        Gui.GuiService.HideAllAgeScreensBehind(base.AgeTransform.Screen);
        // The left card gets the player's empire, and the right card gets both the real and the
        // displayed opponent.
        LeftCard.Bind(GroundBattle, BattleReport, GroundBattleViewer, LeftEmpire);
        RightCard.Bind(GroundBattle, BattleReport, GroundBattleViewer, RightEmpire, DisplayedRightEmpire);
        IntroductionLocationLabel.Text = Gui.Localize("%GroundBattleScreenLocationFormat", GroundBattle.DefenderNode.LocalizedName);
        GuiGroundBattleStrategy leftStrategy = new GuiGroundBattleStrategy(GroundBattle.GetStrategyNameOfEmpire(LeftEmpire), null);
        GuiGroundBattleStrategy rightStrategy = new GuiGroundBattleStrategy(GroundBattle.GetStrategyNameOfEmpire(RightEmpire), null);
        IntroductionLeftStrategyNameLabel.Text = leftStrategy.Title;
        IntroductionRightStrategyNameLabel.Text = rightStrategy.Title;
        GuiEmpire leftGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(LeftEmpire);
        // The left leader name is resolved from the attacker fleet and the right one from the
        // defending star system.
        IntroductionLeftEmpireNameLabel.Text = Gui.ColorizeText(leftGuiEmpire.GetLeaderName(GroundBattle.AttackerFleetGUID, Gui.PlayerEmpire, false, false, true, "%EmpireYouTitle"), leftGuiEmpire.Empire.DefaultColor);
        GuiEmpire rightGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(DisplayedRightEmpire);
        IntroductionRightEmpireNameLabel.Text = Gui.ColorizeText(rightGuiEmpire.GetLeaderName(GroundBattle.DefenderColonizedStarSystemGUID, Gui.PlayerEmpire, false, false, true, "%EmpireYouTitle"), rightGuiEmpire.Empire.DefaultColor);
        // Every animated group is hidden and its modifiers reset so OnEndShow can start the
        // entrance animations from the beginning. Keeping the skip button hidden until then also
        // blocks the speed shortcuts.
        IntroductionGroup.Visible = false;
        IntroductionGroup.ResetAllModifiers(true, true, false);
        LeftCard.AgeTransform.Visible = false;
        LeftCard.AgeTransform.ResetAllModifiers(true, false, false);
        RightCard.AgeTransform.Visible = false;
        RightCard.AgeTransform.ResetAllModifiers(true, false, false);
        SkipButton.Visible = false;
        SkipButton.ResetAllModifiers(true, false, false);
        ConclusionGroup.Visible = false;
        ConclusionGroup.ResetAllModifiers(true, true, true);
        IInputOptionsService service = Services.GetService<IInputOptionsService>();
        // Tooltips embed the player's current key bindings for the three speed actions.
        SlowerButtonTooltip.Content = Gui.LocalizeWithShortcut("%BattleScreenSlowSpeedDescription", service.InputBindingsEncounterSlowDown);
        ResetButtonTooltip.Content = Gui.LocalizeWithShortcut("%BattleScreenResetSpeedDescription", service.InputBindingsEncounterResetSpeed);
        FasterButtonTooltip.Content = Gui.LocalizeWithShortcut("%BattleScreenIncreaseSpeedDescription", service.InputBindingsEncounterSpeedUp);
        // Marks the screen dirty so the next Refresh fills the cards and speed controls.
        base.Dirty = true;
        Gui.PlaySound(2526626142u);
    }

    /// <summary>
    /// Reveals the groups hidden by OnBeginShow and starts their entrance animations once the show
    /// transition ends.
    /// </summary>
    protected override void OnEndShow()
    {
        base.OnEndShow();
        IntroductionGroup.Visible = true;
        IntroductionGroup.StartAllModifiers(true, true);
        LeftCard.AgeTransform.Visible = true;
        LeftCard.EmpireNameGroup.Visible = true;
        LeftCard.AgeTransform.StartAllModifiers(true, true);
        RightCard.AgeTransform.Visible = true;
        RightCard.EmpireNameGroup.Visible = true;
        RightCard.AgeTransform.StartAllModifiers(true, true);
        SkipButton.Visible = true;
        SkipButton.StartAllModifiers(true, false);
    }

    /// <summary>
    /// Does nothing until a viewer is attached. The cards refresh first, then any delayed damage
    /// flagged by viewer events is applied once, and then the speed controls update.
    /// </summary>
    protected override void Refresh()
    {
        Gui.AssertNotNull(GroundBattle);
        if (!(GroundBattleViewer == null))
        {
            base.Refresh();
            LeftCard.Refresh();
            RightCard.Refresh();
            if (emptyBars)
            {
                LeftCard.ApplyDelayedDamage();
                RightCard.ApplyDelayedDamage();
                emptyBars = false;
            }
            RefreshTimeFlowGroup();
        }
    }

    /// <summary>
    /// Screens behind are shown again before the base hide transition starts.
    /// </summary>
    protected override void OnBeginHide(bool instant)
    {
        Gui.GuiService.ShowAllAgeScreensBehind(base.AgeTransform.Screen);
        base.OnBeginHide(instant);
    }

    /// <summary>
    /// Every hide ends the binding, and clearing Dirty stops a pending Refresh from running on the
    /// now-null battle.
    /// </summary>
    protected override void OnEndHide()
    {
        base.OnEndHide();
        Unbind();
        base.Dirty = false;
    }

    /// <summary>
    /// Faster is enabled while the scale is below the last threshold, and slower while it is above
    /// the first. With fewer than two thresholds both stay disabled. For example, with thresholds
    /// {0.5, 1, 2, 4} and a scale of 4, only slower is enabled.
    /// </summary>
    private void RefreshTimeFlowGroup()
    {
        if (isMouseInsideResetButton)
        {
            ResetButtonLabel.Text = "=1";
        }
        else
        {
            ResetButtonLabel.Text = GroundBattleViewer.TimeScale.ToString();
        }
        FasterButtonAgeTransform.Enable = TimeScaleThresholds.Length > 1 && GroundBattleViewer.TimeScale < TimeScaleThresholds[TimeScaleThresholds.Length - 1];
        SlowerButtonAgeTransform.Enable = TimeScaleThresholds.Length > 1 && GroundBattleViewer.TimeScale > TimeScaleThresholds[0];
    }

    /// <summary>
    /// Always resets to 1, whether or not 1 is one of the thresholds.
    /// </summary>
    private void OnResetButtonCb()
    {
        GroundBattleViewer.TimeScale = 1f;
        RefreshTimeFlowGroup();
    }

    private void OnResetButtonMouseEnterCb()
    {
        isMouseInsideResetButton = true;
        RefreshTimeFlowGroup();
    }

    private void OnResetButtonMouseLeaveCb()
    {
        isMouseInsideResetButton = false;
        RefreshTimeFlowGroup();
    }

    /// <summary>
    /// Keeps the last threshold below the current scale. With thresholds {0.5, 1, 2, 4} and a scale
    /// of 2, it takes 0.5, then 1, then stops at 2, so the scale becomes 1. If no threshold is
    /// lower, nothing changes.
    /// </summary>
    private void OnSlowerButtonCb()
    {
        bool foundThreshold = false;
        float newTimeScale = 1f;
        for (int i = 0; i < TimeScaleThresholds.Length; i++)
        {
            float timeScaleThreshold = TimeScaleThresholds[i];
            if (!(timeScaleThreshold < GroundBattleViewer.TimeScale))
            {
                break;
            }
            foundThreshold = true;
            newTimeScale = timeScaleThreshold;
        }
        if (foundThreshold)
        {
            GroundBattleViewer.TimeScale = newTimeScale;
            RefreshTimeFlowGroup();
        }
    }

    /// <summary>
    /// Walks down from the top and keeps the lowest threshold still above the current scale. With
    /// thresholds {0.5, 1, 2, 4} and a scale of 1, it takes 4, then 2, then stops at 1, so the
    /// scale becomes 2. At or above the top threshold nothing changes.
    /// </summary>
    private void OnFasterButtonCb()
    {
        bool foundThreshold = false;
        float newTimeScale = GroundBattleViewer.TimeScale;
        for (int thresholdIndex = TimeScaleThresholds.Length - 1; thresholdIndex >= 0; thresholdIndex--)
        {
            float timeScaleThreshold = TimeScaleThresholds[thresholdIndex];
            if (timeScaleThreshold <= GroundBattleViewer.TimeScale)
            {
                break;
            }
            foundThreshold = true;
            newTimeScale = timeScaleThreshold;
        }
        if (foundThreshold)
        {
            GroundBattleViewer.TimeScale = newTimeScale;
            RefreshTimeFlowGroup();
        }
    }

    private void GroundBattleViewer_OnUnitAttack(object sender, EventArgs e)
    {
        base.Dirty = true;
    }

    /// <summary>
    /// A round's first hit flags the cards to apply their delayed damage on the next Refresh.
    /// </summary>
    private void GroundBattleViewer_OnRoundFirstUnitHit(object sender, EventArgs e)
    {
        base.Dirty = true;
        emptyBars = true;
    }

    private void GroundBattleViewer_OnBombardmentFinished(object sender, EventArgs e)
    {
        base.Dirty = true;
        emptyBars = true;
    }

    /// <summary>
    /// Only the two bombardment phases are handled. Entering the bombardment-to-attack phase also
    /// flags delayed damage, like a round's first hit.
    /// </summary>
    private void GroundBattleViewer_OnPhaseChanged(object sender, EventArgs e)
    {
        GroundBattleViewer groundBattleViewer = sender as GroundBattleViewer;
        switch (groundBattleViewer.CurrentPhase)
        {
            case global::GroundBattleViewer.PhaseType.BombardmentPhase:
                base.Dirty = true;
                break;
            case global::GroundBattleViewer.PhaseType.BombardmentToAttackPhase:
                base.Dirty = true;
                emptyBars = true;
                break;
        }
    }

    /// <summary>
    /// Closing goes through HandleInput, so the close button and the exit action share the same
    /// viewer exit.
    /// </summary>
    private void OnCloseCb(GameObject obj = null)
    {
        HandleInput(InputAction.Exit);
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
    }
}
