// The game's title line of a quest objective set.
public class QuestObjectiveTitle : GuiPanel
{
	public GuiQuest GuiQuest { get; private set; }

	public QuestObjectiveSet ObjectiveSet { get; private set; }

	public void Bind(GuiQuest guiQuest, QuestObjectiveSet objectiveSet, bool showProgress)
	{
		this.GuiQuest = guiQuest;
		this.ObjectiveSet = objectiveSet;
	}

	public void Unbind()
	{
		this.GuiQuest = null;
		this.ObjectiveSet = null;
	}
}
