/*
 * Quest event marking a quest's completion.
 */
using Cyrotor.Unity.Game;

public class EventOnQuestCompleted : EventOnQuest
{
    public EventOnQuestCompleted(Cyrotor.Unity.Game.Empire empire, Quest quest) : base(empire, quest)
    {
    }
}
