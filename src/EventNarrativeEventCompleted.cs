/*
 * Completed-quest event marking the end of a narrative event.
 */
using Cyrotor.Unity.Game;
public class EventNarrativeEventCompleted : EventOnQuestCompleted
{
    public EventNarrativeEventCompleted(Cyrotor.Unity.Game.Empire empire, Quest quest) : base(empire, quest)
    {
    }
}
