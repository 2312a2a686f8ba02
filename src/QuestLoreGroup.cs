// The game's group showing the lore text of a quest objective set.
public class QuestLoreGroup : GuiPanel
{
	public GuiQuest GuiQuest { get; private set; }

	public QuestObjectiveSet ObjectiveSet { get; private set; }

	public void SetLore(GuiQuest guiQuest, QuestObjectiveSet objectiveSet, bool compact)
	{
		this.GuiQuest = guiQuest;
		this.ObjectiveSet = objectiveSet;
	}
}
