/*
 * Empire event about a single quest; base for quest events.
 */
using Cyrotor.Unity.Game;

public class EventOnQuest : Cyrotor.Unity.Event.EmpireEvent
{
    public EventOnQuest(Cyrotor.Unity.Game.Empire empire, Quest quest) : base(empire)
    {
        this.Quest = quest;
    }

    public Quest Quest { get; private set; }
}
