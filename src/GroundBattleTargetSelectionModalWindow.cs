/*
 * Shows a modal list of ground battle targets as cards, at most four at a time, with previous and
 * next buttons to slide the visible window when there are more. ShowTargets binds the cards,
 * resets the selection and opens the window. The caller gets the chosen star system through
 * TargetSelected, and gets SelectionCanceled on cancel. Visibility of the table children holds the
 * scroll state, and the end of a turn closes the window.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundBattleTargetSelectionModalWindow : GuiModalWindow
{
    public GuiRadioGroup CardRadioGroup;

    public AgeTransform TargetCardsTable;

    public Transform TargetCardPrefab;

    public AgeTransform SelectorGroup;

    public AgeControlButton PreviousButton;

    public AgeControlButton NextButton;

    public AgePrimitiveLabel PositionLabel;

    public AgeControlButton ValidateButton;

    private GameEntityGUID gameNodeGUID;

    private IEndTurnService endTurnService;

    /// <summary>
    /// Width of the visible card window; any targets beyond this count are reached with the
    /// selector buttons.
    /// </summary>
    public readonly int MaxCardNumber = 4;

    public readonly string PositionFormat = "{0}/{1}";

    private List<GuiGroundBattle> targets = new List<GuiGroundBattle>();

    /// <summary>
    /// Last selection index seen by OnCardSelected, kept so a second click on the same card can
    /// confirm it.
    /// </summary>
    private int currentSelection = -1;

    public event Action<ColonizedStarSystem> TargetSelected;

    public event Action SelectionCanceled;
    
    private int TotalCardCount
    {
        get { return targets.Count; }
    }

    private Fleet Fleet { get; set; }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.endTurnService;
        }
        set
        {
            if (this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
            }
            this.endTurnService = value;
            if (this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
            }
        }
    }

    /// <summary>
    /// The order matters here: the cards are bound and the radio group is reset to -1 before it is
    /// loaded, so the window always opens with no card chosen and the validate button disabled.
    /// </summary>
    public void ShowTargets(List<GuiGroundBattle> targets, GameNode orbit, Fleet fleet)
    {
        this.targets = targets;
        this.Fleet = fleet;
        this.BindCards();
        this.CardRadioGroup.CurrentSelection = -1;
        this.currentSelection = -1;
        this.CardRadioGroup.Load();
        this.RefreshButtonsState();
        this.gameNodeGUID = orbit.GUID;
        Gui.GuiService.ShowWindow(this, false);
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
    }

    protected override void OnEndHide()
    {
        var componentsInChildren = this.CardRadioGroup.TogglesTable.GetComponentsInChildren<EmpireSystemCard>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            componentsInChildren[i].Unbind();
        }
        base.OnEndHide();
        this.EndTurnService = null;
    }

    protected override void OnCancelCb(GameObject sender = null)
    {
        if (this.SelectionCanceled != null)
        {
            this.SelectionCanceled();
        }
        base.OnCancelCb(sender);
    }

    private void BindCards()
    {
        this.TargetCardsTable.ReserveChildren(targets.Count, this.TargetCardPrefab, "EmpireFleets");
        this.TargetCardsTable.RefreshChildrenIList<GuiGroundBattle>(targets, this.RefreshTargetCard);
        this.AdjustSizeAndPosition();
    }

    private void RefreshTargetCard(AgeTransform child, GuiGroundBattle target, int index)
    {
        var empireShipCard = child.GetComponent<EmpireSystemCard>();
        Gui.AssertNotNull(empireShipCard);
        empireShipCard.Bind(target, Fleet);
    }

    /// <summary>
    /// Width is taken from the first card, so at least one target is expected. For example, 6
    /// targets with 200-pixel cards and 10-pixel spacing give 4 visible cards and a width of 4 ×
    /// 200 + 3 × 10 = 830, and cards 0 to 3 are made visible.
    /// </summary>
    private void AdjustSizeAndPosition()
    {
        var visibleCardsCount = Math.Min(TotalCardCount, MaxCardNumber);
        float cardWidth = TargetCardsTable.Children[0].Width;
        float cardMargin = TargetCardsTable.HorizontalSpacing;
        TargetCardsTable.Width = (visibleCardsCount * cardWidth) + (visibleCardsCount - 1) * cardMargin;

        for (int i = 0; i < TargetCardsTable.Children.Count; i++)
        {
            TargetCardsTable.Children[i].Visible = i < visibleCardsCount; 
        }

        TargetCardsTable.ArrangeChildren(false);
        TargetCardsTable.CenterOnParentHorizontally();

        this.RefreshSelector();
    }

    private void RefreshSelector()
    {
        // For example, 6 targets give 2 hidden cards, so the label reads "1/3" at the start and
        // Next stays enabled until the first shown card has index 2.
        var hideableCardCount = TotalCardCount - MaxCardNumber;
        SelectorGroup.Visible = hideableCardCount > 0;

        if (SelectorGroup.Visible)
        {
            var firstShownCardIndex = GetFirstCardShownIndex();
            PositionLabel.Text = string.Format(PositionFormat, firstShownCardIndex + 1, hideableCardCount + 1);

            PreviousButton.Enable = firstShownCardIndex > 0;
            NextButton.Enable = firstShownCardIndex < hideableCardCount;
        }
    }

    /// <summary>
    /// The first visible child is the scroll position; it returns -1 when no card is visible.
    /// </summary>
    private int GetFirstCardShownIndex()
    {
        for (int i = 0; i < TargetCardsTable.Children.Count; i++)
        {
            if (TargetCardsTable.Children[i].Visible)
            {
                return i;
            }
        }
        return -1;
    }

    private void RefreshButtonsState()
    {
        ValidateButton.Enable = CardRadioGroup.CurrentSelection >= 0;
    }

    /// <summary>
    /// Picking the card that is already selected confirms it, as if Validate had been pressed.
    /// </summary>
    private void OnCardSelected(int selection)
    {
        RefreshButtonsState();
        if (selection == currentSelection)
        {
            OnValidateCb();
        }

        currentSelection = selection;
    }

    private void OnValidateCb(GameObject sender = null)
    {
        if (TargetSelected != null)
        {
            // Reports the system of the card behind the radio group's current toggle; the window
            // closes even when nothing is listening.
            var target = CardRadioGroup.CurrentToggle.GetComponent<EmpireSystemCard>();
            TargetSelected(target.System);
        }

        Gui.GuiService.HideWindow(this, false);
    }

    /// <summary>
    /// Moves the visible window by delta so that exactly the cards from the new first index up to
    /// four after it stay visible. The selector buttons are what keep delta inside the valid range.
    /// </summary>
    private void ShowOtherCards(int delta)
    {
        var firstCardShownIndex = GetFirstCardShownIndex();
        var childrenCount = TargetCardsTable.Children.Count;
        if (firstCardShownIndex >= 0 && firstCardShownIndex < childrenCount)
        {
            var newFirstCardIndex = firstCardShownIndex + delta;
            for (int i = 0; i < TargetCardsTable.Children.Count; i++)
            {
                TargetCardsTable.Children[i].Visible = newFirstCardIndex <= i && i < newFirstCardIndex+MaxCardNumber;
            }
        }
        RefreshSelector();
    }

    private void OnPreviousClickCb(GameObject sender = null)
    {
        ShowOtherCards(-1);
    }

    private void OnNextClickCb(GameObject sender = null)
    {
        ShowOtherCards(1);
    }
    
    /// <summary>
    /// When the turn ends, the stored orbit is cleared and the window closes without raising either
    /// event.
    /// </summary>
    private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_Ended))
        {
            this.gameNodeGUID = GameEntityGUID.Zero;
            Gui.GuiService.HideWindow(this, false);
        }
    }
}
