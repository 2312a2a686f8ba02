/// <summary>
/// Panel telling the lore of a quest objective set, at its outcome or at its start.
/// </summary>
public class QuestLorePanel : GuiPanel
{
	public GuiQuest GuiQuest { get; private set; }

	public QuestObjectiveSet ObjectiveSet { get; private set; }

	public bool ShowOutcome { get; private set; }

	public bool ShowTitle { get; private set; }

	public void Bind(GuiQuest guiQuest, QuestObjectiveSet objectiveSet, bool showOutcome, bool showTitle)
	{
		this.GuiQuest = guiQuest;
		this.ObjectiveSet = objectiveSet;
		this.ShowOutcome = showOutcome;
		this.ShowTitle = showTitle;
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.GuiQuest = null;
		this.ObjectiveSet = null;
	}
}
