/*
 * Quest event marking the start of a narrative event for an empire.
 */
using Cyrotor.Unity.Game;
public class EventNarrativeEventBegun : EventOnQuest
{
    public EventNarrativeEventBegun(Cyrotor.Unity.Game.Empire empire, Quest quest) : base(empire, quest)
    {
    }
}
