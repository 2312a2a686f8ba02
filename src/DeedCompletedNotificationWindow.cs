/*
 * Shows the outcome of a deed quest: the objective title, the outcome lore and, depending on the
 * quest state, either the owned rewards or the winner's title with a possible wonder refund.
 * OnBeginShow binds everything from the quest's current step and then sizes the description group
 * to its arranged content; OnEndHide unbinds the same parts.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DeedCompletedNotificationWindow
   : QuestNotificationWindow
{   

    // Fields
    public AgePrimitiveLabel StatusTitle;
    public AgeTransform DescriptionGroup;
    public AgeTransform DescriptionContentTable;
    public QuestObjectiveTitle ObjectiveTitle;
    public QuestLorePanel OutcomeLore;
    public AgeTransform RewardGroup;
    public QuestRewardsTable RewardsTable;
    public AgeTransform RefundGroup;
    public AgePrimitiveLabel RefundLabel;
    private NotificationDeedCompleted notificationDeedCompleted;
    /// <summary>
    /// Lower bound for the reward group's height before margins are added.
    /// </summary>
    private readonly float minimalRewardHeight = 58f;


    // Methods
    protected override void OnBeginShow ( bool instant) {
        base.OnBeginShow(instant);
        this.notificationDeedCompleted = this.GuiNotification as NotificationDeedCompleted;
        Gui.AssertNotNull( this.notificationDeedCompleted);
        QuestStep currentStep = this.GuiQuest.Quest.GetCurrentStep();
        Gui.AssertNotNull( currentStep);
        QuestObjectiveSet ownObjectiveSet = currentStep.GetOwnObjectiveSet();
        Gui.AssertNotNull( ownObjectiveSet);
        this.ObjectiveTitle.Bind( this.GuiQuest, ownObjectiveSet, false);
        if (this.ObjectiveTitle.AgeTransform.AgeTooltip != null)
        {
            this.ObjectiveTitle.AgeTransform.AgeTooltip.Content = this.GuiDeed.GetObjectiveTooltip( ownObjectiveSet);
        }
        this.OutcomeLore.Bind( this.GuiQuest, ownObjectiveSet, true, false);
        // Completed shows the rewards; Failed names the winner and may show a refund; any other
        // state hides both groups.
        switch (this.GuiQuest.Quest.State)
        {
            case QuestState.Completed:
            {
                this.StatusTitle.Text = "%NotificationDeedCompletedObjectiveTitle";
                this.RewardGroup.Visible = this.RewardsTable.Bind( this.GuiDeed, currentStep.GetOwnObjectiveSet(), QuestReward.State.Owned, true, false);
                this.AdjustRewardSize();
                this.RefundGroup.Visible = false;
                break;
            }
            case QuestState.Failed:
            {
                this.StatusTitle.Text = Gui.Localize( "%NotificationDeedFailedObjectiveTitle", this.notificationDeedCompleted.Winner.GetLeaderName( Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle"));
                this.RewardGroup.Visible = false;
                // The refund is shown only when positive, rounded to a whole number, so 12.6
                // becomes "13"; Math.Round's default rounds halves to even, so 12.5 becomes "12".
                if ((double) this.notificationDeedCompleted.WonderRefundAmount > 0.0)
                {
                    this.RefundGroup.Visible = true;
                    this.RefundLabel.Text = Gui.Localize( "%NotificationDeedRefundAmountFormat", "" + Math.Round( (double) this.notificationDeedCompleted.WonderRefundAmount));
                }
                else
                {
                    this.RefundGroup.Visible = false;
                }
                break;
            }
            default:
            {
                this.RefundGroup.Visible = false;
                this.RewardGroup.Visible = false;
                break;
            }
        }
        // The table is arranged first so its height reflects which groups are now visible.
        this.DescriptionContentTable.ArrangeChildren( false);
        this.DescriptionGroup.Height = this.DescriptionContentTable.Height;
    }

    protected override  void OnEndHide ( ) {
        base.OnEndHide();
        this.ObjectiveTitle.Unbind();
        this.OutcomeLore.Unbind();
        this.RewardsTable.Unbind();
        this.notificationDeedCompleted = null;
    }

    private void AdjustRewardSize ( ) {
        if (this.RewardGroup.Visible)
        {
            // With a rewards table 40 high and a top margin of 6, the group becomes max(58, 40) +
            // 12 = 70.
            this.RewardGroup.Height = Mathf.Max( this.minimalRewardHeight, this.RewardsTable.RewardsTable.Height) + 2f * this.RewardsTable.RewardsTable.PixelMarginTop;
        }
    }

    /// <summary>
    /// Null when the bound quest is not a deed.
    /// </summary>
    public GuiDeed GuiDeed
    {
        get
        {
            return this.GuiQuest as GuiDeed;
        }
    }
}
