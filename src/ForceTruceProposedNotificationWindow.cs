/*
 * Shows a proposed forced truce and lets the player accept or refuse it. OnBeginShow resolves
 * unlinked tributes and resets both breakdown panels; Refresh fills the participants, the
 * war-score gauge, the per-entity compensation tables and the refusal cost; the toggle callbacks
 * animate each breakdown. Accepting or refusing posts an answer order for the war looked up by
 * GUID, marks the notification answered and dismisses it. The notification property is assigned in
 * both OnBeginShow and Refresh, and AnswerForceTruce relies on that assignment.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

public class ForceTruceProposedNotificationWindow : ForceTruceBaseNotificationWindow
{
    public Transform BreakdownLinePrefab;

    public AgeControlToggle WinnerBreakdownToggle;
    public AgeTransform WinnerBreakdownGroup;
    public AgeTransform WinnerBreakdownTable;

    public AgeControlToggle LooserBreakdownToggle;
    public AgeTransform LooserBreakdownGroup;
    public AgeTransform LooserBreakdownTable;

    public AgeTransform RefuseButton;
    public AgePrimitiveLabel RefuseButtonCostLabel;

    private NotificationForceTruceProposed NotificationForceTruceProposed { get; set; }

    protected override void OnBeginShow(bool instant)
    {
        this.NotificationForceTruceProposed = this.GuiNotification as NotificationForceTruceProposed;
        Gui.Assert(this.NotificationForceTruceProposed != null);

        for (int i = 0; i < this.NotificationForceTruceProposed.DiplomaticTributes.Length; i++)
        {
            DiplomaticTribute tribute = this.NotificationForceTruceProposed.DiplomaticTributes[i];
            // Tributes with neither side set are resolved through LoadGame before the window reads
            // them.
            if (tribute.EmpireWhichProvides == null && tribute.EmpireWhichReceives == null)
            {
                tribute.LoadGame(Gui.Game);
            }
        }

        // reset breakdown toggles and visibility
        this.WinnerBreakdownToggle.State = false;
        this.LooserBreakdownToggle.State = false;
        // Resetting the modifiers makes each show start with the breakdown groups matching the
        // toggles just set to false.
        this.WinnerBreakdownGroup.ResetAllModifiers(true, false, true);
        this.LooserBreakdownGroup.ResetAllModifiers(true, false, true);

        base.OnBeginShow(instant);
    }

    protected override void Refresh()
    {
        this.NotificationForceTruceProposed = this.GuiNotification as NotificationForceTruceProposed;
        Gui.AssertNotNull(this.NotificationForceTruceProposed);

        this.SetParticipantLabel(this.WinnerTitle, this.WinnerLabel, this.WinnerGradientBackground, this.NotificationForceTruceProposed.EmpiresWhichReceives);
        this.SetParticipantLabel(this.LooserTitle, this.LooserLabel, this.LooserGradientBackground, this.NotificationForceTruceProposed.EmpiresWhichProvides);

        // label
        this.WarScoreLabel.Text = string.Format("{0}[warPoint]", this.NotificationForceTruceProposed.TotalWarExhaustCompensation * (this.NotificationForceTruceProposed.IsWinner ? 1f : -1f));

        // gauge, you always start at 100 as this is the compensation the other side had to pay
        // later this value becomes "how much did we had to pay in war endurance"
        this.WarScoreGauge.Refresh(
            100f,
            this.NotificationForceTruceProposed.EmpiresWhichReceives[0].Color,
            Mathf.Clamp(100f - this.NotificationForceTruceProposed.TotalWarExhaustCompensation, 0f, 100f),
            this.NotificationForceTruceProposed.EmpiresWhichProvides[0].Color,
            0.5f,
            false);

        // breakdown
        List<NotificationForceTruceBreakdownData> winnerBreakdownList = new List<NotificationForceTruceBreakdownData>();
        // Each winner compensation entry becomes one breakdown row; the table below is sized from
        // this list's count.
        for (int i = 0; i < this.NotificationForceTruceProposed.WinnerCompensationsPerEntity.Count; i++)
        {
            winnerBreakdownList.Add(new NotificationForceTruceBreakdownData(this.NotificationForceTruceProposed.WinnerCompensationsPerEntity[i]));
        }

        List<NotificationForceTruceBreakdownData> looserBreakdownList = new List<NotificationForceTruceBreakdownData>();
        for (int i = 0; i < this.NotificationForceTruceProposed.LooserCompensationsPerEntity.Count; i++)
        {
            looserBreakdownList.Add(new NotificationForceTruceBreakdownData(this.NotificationForceTruceProposed.LooserCompensationsPerEntity[i]));
        }

        // always manually add war exhaust to the looser, because we don't get the planets given or taken back which are normally in the list
        looserBreakdownList.Add(new NotificationForceTruceBreakdownData(Gui.Localize("%NotificationForceTruceBreakdownWarLostTitle"), this.NotificationForceTruceProposed.WarExhaust));

        // first winner
        this.WinnerBreakdownTable.ReserveChildren(winnerBreakdownList.Count, this.BreakdownLinePrefab, "WinnerBreakdownLine");
        // ReserveChildren sized the table with the shared prefab; RefreshChildrenIList then passes
        // each item and its index to BindBreakdownLine, and ArrangeChildren lays the rows out.
        this.WinnerBreakdownTable.RefreshChildrenIList(winnerBreakdownList, this.BindBreakdownLine);
        this.WinnerBreakdownTable.ArrangeChildren(false);

        // now looser
        this.LooserBreakdownTable.ReserveChildren(looserBreakdownList.Count, this.BreakdownLinePrefab, "LooserBreakdownLine");
        // The loser table has one row more than its per-entity entries because of the
        // war-exhaustion row added above.
        this.LooserBreakdownTable.RefreshChildrenIList(looserBreakdownList, this.BindBreakdownLine);
        this.LooserBreakdownTable.ArrangeChildren(false);

        // The cost is turned into text once and reused in both the button label and the failure
        // tooltip.
        string costString = DepartmentOfTheTreasury.GetForceTruceRefusalCost(Gui.PlayerEmpire).ToString();
        this.RefuseButtonCostLabel.Text = Gui.Localize("%NotificationForceTruceRefuseCostTitle", costString);

        // When the player cannot pay, the button is disabled and its tooltip is built as a
        // cannot-afford failure that shows the cost with the prestige marker.
        if (DepartmentOfTheTreasury.CanAffordForceTruceRefusalCost(Gui.PlayerEmpire))
        {
            this.RefuseButton.Enable = true;
            this.RefuseButton.AgeTooltip.Content = Gui.Localize("%NotificationForceTruceRefuseDescription");
        }
        else
        {
            this.RefuseButton.Enable = false;
            this.RefuseButton.AgeTooltip.Content = Gui.FormatFailure("%NotificationForceTruceRefuseDescription", FailureFlags.CannotAfford, costString + "[prestigeColored]", null, null);
        }

        base.Refresh();
    }

    private void BindBreakdownLine(AgeTransform tableItem, NotificationForceTruceBreakdownData breakdownData, int index)
    {
        // Rows without a ForceTruceBreakdownLine component are skipped rather than bound.
        ForceTruceBreakdownLine line = tableItem.GetComponent<ForceTruceBreakdownLine>();
        if (line != null)
        {
            line.Bind(breakdownData);
        }
    }

    private void AnswerForceTruce(ForceTruce.State state)
    {
        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
        WarInstance warInstance = null;
        // If the war is not found no order is posted, yet the notification is still marked
        // answered and dismissed below, so the window closes either way.
        if (diplomaticWarRepositoryService.TryGetWarInstance(this.NotificationForceTruceProposed.WarInstanceGUID, out warInstance))
        {
            Cyrotor.Unity.Game.Orders.Order order = new OrderAnswerForceTruce(warInstance, state);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
        else
        {
            Game.LogWarning("Could not retrieve WarInstance#{0} from repository. Hiding notification.", this.NotificationForceTruceProposed.WarInstanceGUID);
        }

        this.NotificationForceTruceProposed.IsAnswered = true;
        Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, false);
    }

    #region UI Callbacks

    void OnWinnerBreakdownCb(GameObject obj = null)
    {
        // The toggle state is passed straight through as the first StartAllModifiers argument, so
        // ticking and unticking start the group's modifiers with opposite settings.
        if (WinnerBreakdownToggle.State)
        {
            WinnerBreakdownGroup.StartAllModifiers(true, false);
        }
        else
        {
            WinnerBreakdownGroup.StartAllModifiers(false, false);
        }
    }

    void OnLooserBreakdownCb(GameObject obj = null)
    {
        if (LooserBreakdownToggle.State)
        {
            LooserBreakdownGroup.StartAllModifiers(true, false);
        }
        else
        {
            LooserBreakdownGroup.StartAllModifiers(false, false);
        }
    }

    /// <summary>
    /// Accept and refuse differ only in the state they pass; both end in AnswerForceTruce's
    /// dismissal.
    /// </summary>
    void OnAcceptCb(GameObject obj = null)
    {
        AnswerForceTruce(ForceTruce.State.Accepted);
    }

    void OnRefuseCb(GameObject obj = null)
    {
        AnswerForceTruce(ForceTruce.State.Refused);
    }

    #endregion
}
