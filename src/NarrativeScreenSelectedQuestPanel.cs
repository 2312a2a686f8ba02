/*
 * Shows the quest chosen in the narrative screen, with title, image, lore and, unless the current
 * step waits for a choice, its objective plus either a rewards table or a podium. Bind always
 * clears the previous quest first, and hiding the panel clears it again. After binding, reward
 * sizing and child layout run so the panel fits what is visible.
 */
using UnityEngine;

public class NarrativeScreenSelectedQuestPanel : GuiPanel
{
	public AgePrimitiveLabel Title;

	public AgePrimitiveImage Image;

	public QuestLoreGroup Lore;

	public QuestObjectiveTitle Objective;

	public AgeTransform PendingObjectiveChoiceGroup;

	public QuestRewardsTable Rewards;                                                             

	public QuestPodiumTable Podium;

	public AgeTransform ContentGroup;

	public AgeTransform GameplayContentGroup;

	public AgeTransform RewardGroup;

	private GuiQuest guiQuest;

	#region Public methods

	public void Bind(Quest selectedQuest)
	{
		this.Unbind();
		this.guiQuest = new GuiQuest(selectedQuest);
		QuestStep currentStep = this.guiQuest.Quest.GetCurrentStep();
		// A step waiting for a choice has no objective set, so the objective, rewards and podium
		// are left unbound and the pending-choice group shows instead.
		bool isPendingDecision = currentStep.StepState == QuestStepState.WaitingForChoice;
		QuestObjectiveSet objectiveSet = (!isPendingDecision ? currentStep.GetOwnObjectiveSet() : null);
		
		this.Title.Text = this.guiQuest.Title;
		this.Image.Image = this.guiQuest.GetImage(Gui.ImageSize.Quest);
		this.Lore.SetLore(this.guiQuest, objectiveSet, false);
		if (!isPendingDecision)
		{
			this.Objective.Bind(this.guiQuest, objectiveSet, true);
			// Ended steps, whether completed or failed, show rewards as collected and running
			// steps as locked; showFailState is exactly the opposite test.
			QuestReward.State rewardState = ((currentStep.State == QuestState.Completed || currentStep.State == QuestState.Failed) ? QuestReward.State.Collected : QuestReward.State.Locked);
			bool showFailState = currentStep.State != QuestState.Completed && currentStep.State != QuestState.Failed;
			switch (this.guiQuest.Quest.GetQuestType())
			{
				case QuestType.Solo:
				{
					this.Rewards.Bind(this.guiQuest, objectiveSet, rewardState, false, false);
					break;
				}
				case QuestType.Competitive:
				{
					this.Rewards.Bind(this.guiQuest, objectiveSet, rewardState, false, false);
					break;
				}
				// Cooperative and coopetitive quests show the podium while the step is still
				// running and switch to the rewards table once it has ended.
				case QuestType.Cooperative:
				case QuestType.Coopetitive:
				{
					if (showFailState)
					{
						this.Podium.Bind(this.guiQuest, objectiveSet, showFailState, false);
					}
					else
					{
						this.Rewards.Bind(this.guiQuest, objectiveSet, rewardState, true, false);
					}
					break;
				}
			}
		}
		// Depends on the objective title's Shown state, which is false on the pending-decision
		// path since Objective was only unbound.
		this.PendingObjectiveChoiceGroup.Visible = !this.Objective.Shown;
		this.AdjustRewardSize();
		this.GameplayContentGroup.ArrangeChildren(false);
		GameplayContentGroup.FitToLastVisibleChildVertically();
		this.ContentGroup.ArrangeChildren(false);
	}

	public void Unbind()
	{
		this.Title.Text = string.Empty;
		this.Image.Image = null;
		this.Objective.Unbind();
		this.Rewards.Unbind();
		this.Podium.Unbind();
		this.guiQuest = null;
	}
	#endregion

	#region Private methods
	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.Unbind();
	}

	/// <summary>
	/// Height is at least 40 plus the group's margins; rewards take precedence if both tables are
	/// visible. For example a 120 rewards table with margins 10 and 10 gives 140, while a podium
	/// adds its own margins before the group's.
	/// </summary>
	private void AdjustRewardSize()
	{
		this.RewardGroup.Visible = this.Rewards.AgeTransform.Visible || this.Podium.AgeTransform.Visible;
		
		if (this.RewardGroup.Visible)
		{
			float height = 40f;
			if (this.Rewards.AgeTransform.Visible)
			{
				height = Mathf.Max(height, this.Rewards.RewardsTable.Height);
			}
			else if (this.Podium.AgeTransform.Visible)
			{
				height = Mathf.Max(height, this.Podium.PodiumLineTable.Height) + this.Podium.AgeTransform.PixelMarginTop + this.Podium.AgeTransform.PixelMarginBottom;
			}

			height += this.RewardGroup.PixelMarginTop;
			height += this.RewardGroup.PixelMarginBottom;
			this.RewardGroup.Height = height;
		}
	}
	#endregion
}
