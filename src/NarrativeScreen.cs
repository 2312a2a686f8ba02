// The game's screen of quests and narrative; a quest can be preselected before it shows.
public class NarrativeScreen : GuiScreen
{
	public Quest PreselectedQuest { get; private set; }

	public void PreselectQuest(Quest quest)
	{
		this.PreselectedQuest = quest;
	}
}
