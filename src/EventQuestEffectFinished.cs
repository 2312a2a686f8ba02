/*
 * Game event that carries the quest effect that finished.
 */
using Cyrotor.Unity.Event;

public class EventQuestEffectFinished : GameEvent
{
	public EventQuestEffectFinished(QuestEffect effect)
	{
		this.Effect = effect;
	}

	public QuestEffect Effect { get; private set; }
}
