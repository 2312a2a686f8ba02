// The game's podium of the empires competing on a quest objective set.
public class QuestPodiumTable : GuiPanel
{
	public AgeTransform PodiumLineTable;

	public GuiQuest GuiQuest { get; private set; }

	public QuestObjectiveSet ObjectiveSet { get; private set; }

	public bool ShowFailState { get; private set; }

	public void Bind(GuiQuest guiQuest, QuestObjectiveSet objectiveSet, bool showFailState, bool compact)
	{
		this.GuiQuest = guiQuest;
		this.ObjectiveSet = objectiveSet;
		this.ShowFailState = showFailState;
	}

	public void Unbind()
	{
		this.GuiQuest = null;
		this.ObjectiveSet = null;
	}
}
