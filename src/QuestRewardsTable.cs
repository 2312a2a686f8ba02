// The game's table of the rewards of a quest objective set.
public class QuestRewardsTable : GuiPanel
{
	public AgeTransform RewardsTable;

	public GuiQuest GuiQuest { get; private set; }

	public QuestObjectiveSet ObjectiveSet { get; private set; }

	public QuestReward.State RewardState { get; private set; }

	/// <summary>
	/// Stores all three values even when one is null; returns true only when both the quest and the
	/// objective set are non-null.
	/// </summary>
	public bool Bind(GuiQuest guiQuest, QuestObjectiveSet objectiveSet, QuestReward.State rewardState, bool showRanks, bool compact)
	{
		this.GuiQuest = guiQuest;
		this.ObjectiveSet = objectiveSet;
		this.RewardState = rewardState;
		return guiQuest != null && objectiveSet != null;
	}

	/// <summary>
	/// Leaves RewardState at its last value; only the quest and the set are cleared.
	/// </summary>
	public void Unbind()
	{
		this.GuiQuest = null;
		this.ObjectiveSet = null;
	}
}
