/*
 * Shows a senate's active laws as a grid of up to six cards and lets the player select one to
 * abrogate or open the law management window. Bind attaches the panel to a Senate, and that
 * Senate's law-collection and slot-count events mark the panel dirty. Showing the panel subscribes
 * it to end-turn client state changes, and the end of hiding drops that subscription. Refresh
 * rebinds every card as an active law, an open slot or a locked slot, then updates the upkeep
 * label and the buttons. SelectedGuiLaw is shared by the card toggles, RefreshButtons and the
 * abrogate handler, and it is cleared when the law collection changes or a cancel order is posted.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class ActiveLawsPanel : GuiPanel
  {
    public static readonly StaticString AbrograteLawDesc = (StaticString) "%AbrogateLawButtonDescription";
    /// <summary>
    /// Static list shared by every panel instance and filled by ref from Senate.CanCancelLaw. It is
    /// cleared before each check, and only its first entry reaches the tooltip.
    /// </summary>
    private static List<StaticString> failureFlags = new List<StaticString>();
    /// <summary>
    /// Refresh reserves a literal 6 cards rather than reading this constant.
    /// </summary>
    public const int MaximumSlotsCount = 6;
    public Transform LawCardPrefab;
    public AgeTransform LawCardsTable;
    public AgeTransform HighlightContainer;
    public AgeControlButton AbrogateButton;
    public AgeControlButton VoteLawsButton;
    public AgePrimitiveLabel LawUpkeepLabel;
    private Senate privateSenate;
    private Game game;
    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// The setter moves both event subscriptions from the old senate to the new one, so rebinding
    /// never leaves handlers on a previous senate. Assigning null only detaches.
    /// </summary>
    private Senate Senate
    {
      get
      {
        return this.privateSenate;
      }
      set
      {
        if (this.privateSenate != null)
        {
          this.privateSenate.OnActiveLawCollectionChanged -= new CollectionChangeEventHandler(this.Senate_OnActiveLawCollectionChanged);
          this.privateSenate.OnNumberOfNewlyActiveLawSlotsChanged -= new EventHandler(this.Senate_OnNewlyActiveLawSlotsChanged);
        }
        this.privateSenate = value;
        if (this.privateSenate == null)
          return;
        this.privateSenate.OnActiveLawCollectionChanged += new CollectionChangeEventHandler(this.Senate_OnActiveLawCollectionChanged);
        this.privateSenate.OnNumberOfNewlyActiveLawSlotsChanged += new EventHandler(this.Senate_OnNewlyActiveLawSlotsChanged);
      }
    }

    private GuiLaw SelectedGuiLaw { get; set; }

    /// <summary>
    /// Follows the same detach-then-attach pattern as Senate. OnBeginShow sets it and OnEndHide
    /// clears it, so state changes only mark the panel dirty while it is shown.
    /// </summary>
    private IEndTurnService EndTurnService
    {
      get
      {
        return this.privateEndTurnService;
      }
      set
      {
        if (this.privateEndTurnService != null)
          this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
        this.privateEndTurnService = value;
        if (this.privateEndTurnService == null)
          return;
        this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
      }
    }

    public void Bind(Senate senate)
    {
      this.Senate = senate;
    }

    public void Unbind()
    {
      this.SelectedGuiLaw = (GuiLaw) null;
      this.Senate = (Senate) null;
    }

    protected override void OnBeginShow(bool instant)
    {
      base.OnBeginShow(instant);
      this.EndTurnService = Services.GetService<IEndTurnService>();
    }

    protected override void OnBeginHide(bool instant)
    {
      base.OnBeginHide(instant);
      // Zeroing the counter after the panel has been seen stops Refresh from flagging those slots
      // as new. This requires a bound Senate, so Bind must precede hiding.
      this.Senate.NumberOfNewlyActiveLawSlots = 0;
    }

    protected override void OnEndHide()
    {
      this.EndTurnService = (IEndTurnService) null;
      base.OnEndHide();
    }

    protected override void Refresh()
    {
      base.Refresh();
      // Cards are unbound before the GUI laws are rebuilt, and ReserveChildren then makes sure the
      // table holds six cards.
      this.UnbindLawCards();
      Gui.GuiWrapperProviderService.UpdateGuiLaws(this.Senate);
      this.LawCardsTable.ReserveChildren(6, this.LawCardPrefab, "ActiveLawCard");
      int unlockedSlotCount = Mathf.RoundToInt(this.Senate.GetPropertyValue(SimulationProperties.Senate.NumberOfActiveLawSlots));
      int slotIndex = 0;
      // Cards are filled in order. The first ActiveLaws.Count cards show laws, the cards up to
      // unlockedSlotCount are open slots, and the rest are locked. For example, with 2 laws and 4
      // unlocked slots, slots 0–1 are laws, 2–3 are open and 4–5 are locked.
      foreach (LawCard child in this.LawCardsTable.GetChildren<LawCard>(true))
      {
        if (slotIndex < this.Senate.ActiveLaws.Count)
        {
          ActiveLaw activeLaw = this.Senate.ActiveLaws[slotIndex];
          child.Bind(Gui.GuiWrapperProviderService.GetGuiLaw(activeLaw.LawDefinition.Name), this.Senate, false, this.gameObject, "SenateScreen", false);
          // Cards are rebound on every refresh, so the toggle is restored by matching the law name
          // against the current selection.
          child.Toggle.State = this.SelectedGuiLaw != null && child.GuiLaw.Name == this.SelectedGuiLaw.Name;
          if (this.game == null)
            this.game = Services.GetService<IGameService>().Game as Game;
          // A law that became active on the current turn gets a disabled card.
          child.AgeTransform.Enable = activeLaw == null || activeLaw.BeginTurn != this.game.Turn;
        }
        else if (slotIndex < unlockedSlotCount)
        {
          // The last NumberOfNewlyActiveLawSlots unlocked slots are marked new. With 4 unlocked
          // and 1 new, only slot 3 qualifies (3 >= 4 - 1).
          bool isNew = slotIndex >= unlockedSlotCount - this.Senate.NumberOfNewlyActiveLawSlots;
          // Open slots are numbered from 1 after the active laws. With 2 laws, slot 2 gets 1 and
          // slot 3 gets 2.
          child.BindAsAvailableSlot(this.gameObject, slotIndex + 1 - this.Senate.ActiveLaws.Count, isNew);
          child.Toggle.State = false;
        }
        else
        {
          // Locked slots are numbered from 1 past the unlocked count. With 4 unlocked, slot 4 gets
          // 1 and slot 5 gets 2.
          child.BindAsLockedSlot(slotIndex + 1 - unlockedSlotCount);
          child.Toggle.State = false;
        }
        ++slotIndex;
      }
      string str = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireLawsUpkeep).ToString(0, false, false) + " " + Gui.GetSymbolString(DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, true, false);
      this.LawUpkeepLabel.Text = Gui.Localize("%ActiveLawsUpkeepTitle", (object) str);
      this.RefreshButtons();
    }

    private void RefreshButtons()
    {
      ActiveLawsPanel.failureFlags.Clear();
      // Abrogation needs a selection, a passing cancel check and a ready client state. The
      // state-change handler below marks the panel dirty so this check is re-run when the turn
      // state moves.
      this.AbrogateButton.Enable = this.SelectedGuiLaw != null && Senate.CanCancelLaw(this.Senate, this.SelectedGuiLaw.ActiveLaw, false, ref ActiveLawsPanel.failureFlags) && Gui.GuiGameWindowService.IsCurrentClientStateReady();
      // The tooltip is reset to the base description on every call, and then the cost and the
      // first failure reason are appended.
      this.AbrogateButton.AgeTransform.AgeTooltip.Content = Gui.Localize((string) ActiveLawsPanel.AbrograteLawDesc);
      if (this.SelectedGuiLaw != null)
      {
        float Value = Senate.ComputeLawCancellationCost(this.Senate, this.SelectedGuiLaw.ActiveLaw);
        GuiResource guiResource = Gui.GuiWrapperProviderService.GetGuiResource(DepartmentOfTheTreasury.Resources.EmpireEmpirePoint);
        // The cancellation cost is appended only when it is positive.
        if ((double) Value > 0.0)
        {
          string str = Gui.VariableColorString + Value.ToString() + Gui.RevertString + " " + guiResource.SymbolString;
          this.AbrogateButton.AgeTransform.AgeTooltip.Content += string.Format(" ({0})", (object) str);
        }
      }
      // Only the first failure flag is shown. Its name is spliced into the localization key and
      // the text is wrapped in a colour tag.
      if (ActiveLawsPanel.failureFlags.Count <= 0)
        return;
      AgeTooltip ageTooltip = this.AbrogateButton.AgeTransform.AgeTooltip;
      ageTooltip.Content = ageTooltip.Content + "\n#E73C3C#" + Gui.Localize(string.Format("%FailureLawAbolish{0}Description", (object) ActiveLawsPanel.failureFlags[0])) + Gui.RevertString;
    }

    private void UnbindLawCards()
    {
      foreach (LawCard child in this.LawCardsTable.GetChildren<LawCard>(true))
        child.Unbind();
    }

    private void OnToggleLawCard(LawCard lawCard)
    {
      // A card with no law is an open or locked slot. Clicking it undoes the toggle and opens the
      // management window instead of changing the selection.
      if (lawCard.GuiLaw == null)
      {
        lawCard.Toggle.State = false;
        lawCard.Toggle.OnResetInteraction();
        Gui.GuiService.ShowWindow<LawsManagementModalWindow>(false);
      }
      else
        this.SelectedGuiLaw = lawCard.Toggle.State ? lawCard.GuiLaw : (GuiLaw) null;
      // All toggles are re-synced after the click, so only cards whose law name matches the
      // selection stay on.
      foreach (LawCard child in this.LawCardsTable.GetChildren<LawCard>(true))
        child.Toggle.State = this.SelectedGuiLaw != null && child.GuiLaw != null && child.GuiLaw.Name == this.SelectedGuiLaw.Name;
      this.RefreshButtons();
    }

    private void OnDoubleClickLawCard(LawCard lawCard)
    {
    }

    /// <summary>
    /// Re-enables the panel that OnAbrogateCb disabled and forces a refresh once the posted order
    /// resolves.
    /// </summary>
    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
      this.AgeTransform.Enable = true;
      this.Dirty = true;
    }

    private void OnManageLawsCb(GameObject obj = null)
    {
      // In god mode, the button posts a cheat order for the player empire instead of opening the
      // window. The order carries whether the control key is held.
      if (GodGalaxyCursor.IsGuiInGodMode())
      {
        OrderApplyDescriptor applyDescriptorOrder = new OrderApplyDescriptor((StaticString) "GovernmentCheatUnlockLawSlots", new GameEntityGUID[1]
        {
          Gui.PlayerEmpire.GUID
        }, Input.IsControlKeyDown());
        Gui.GetActivePlayerController().PostOrder((Cyrotor.Unity.Game.Orders.Order) applyDescriptorOrder, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
      }
      else
        Gui.GuiService.ShowWindow<LawsManagementModalWindow>(false);
    }

    /// <summary>
    /// The cancel check is repeated right before posting the order. SelectedGuiLaw must be set,
    /// which the enabled state of AbrogateButton normally guarantees.
    /// </summary>
    private void OnAbrogateCb(GameObject obj = null)
    {
      ActiveLawsPanel.failureFlags.Clear();
      if (!Senate.CanCancelLaw(this.Senate, this.SelectedGuiLaw.ActiveLaw, false, ref ActiveLawsPanel.failureFlags))
        return;
      PlayerController activePlayerController = Gui.GetActivePlayerController();
      Order order = (Order) new OrderCancelLaw(this.Senate.Empire.Index, this.SelectedGuiLaw.ActiveLaw.GUID, true, false, false, true);
      Ticket ticket;
      activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
      // The panel stays disabled until OnOrderComplete runs. The selection is dropped because the
      // law is being removed.
      this.AgeTransform.Enable = false;
      this.SelectedGuiLaw = (GuiLaw) null;
    }

    private void Senate_OnActiveLawCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
      // The selected law may no longer be active, so the selection is cleared before the refresh.
      this.SelectedGuiLaw = (GuiLaw) null;
      this.Dirty = true;
    }

    private void Senate_OnNewlyActiveLawSlotsChanged(object sender, EventArgs e)
    {
      this.Dirty = true;
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
      // Only these two client states trigger a refresh. They are the transitions that can change
      // IsCurrentClientStateReady and the per-turn card enabling.
      if (e.GameClientStateType == typeof (GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof (GameClientState_Turn_Main))
        this.Dirty = true;
    }
  }
