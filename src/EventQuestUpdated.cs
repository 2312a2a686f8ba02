/// <summary>
/// Quest event with no state beyond its base's empire and quest.
/// </summary>
public class EventQuestUpdated : EventOnQuest
{
	public EventQuestUpdated(Cyrotor.Unity.Game.Empire empire, Quest quest) : base(empire, quest)
	{
	}
}
