/// <summary>
/// Quest event with nothing beyond the empire and quest.
/// </summary>
public class EventQuestBegun : EventOnQuest
{
	public EventQuestBegun(Cyrotor.Unity.Game.Empire empire, Quest quest) : base(empire, quest)
	{
	}
}
