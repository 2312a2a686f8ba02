/// <summary>
/// Quest event that also carries the quest step that ended.
/// </summary>
public class EventQuestChoiceEnded : EventOnQuest
{
	public EventQuestChoiceEnded(Cyrotor.Unity.Game.Empire empire, Quest quest, QuestStep step) : base(empire, quest)
	{
		this.QuestStep = step;
	}

	public QuestStep QuestStep { get; private set; }
}
