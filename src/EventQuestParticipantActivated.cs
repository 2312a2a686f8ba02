/// <summary>
/// Quest event that carries the quest step tied to the activation.
/// </summary>
public class EventQuestParticipantActivated : EventOnQuest
{
	public EventQuestParticipantActivated(Cyrotor.Unity.Game.Empire empire, Quest quest, QuestStep step) : base(empire, quest)
	{
		this.QuestStep = step;
	}

	public QuestStep QuestStep { get; private set; }
}
