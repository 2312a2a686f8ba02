/*
 * Empire event naming a piece of content that the empire just unlocked.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventNewUnlockedContent : EmpireEvent
{
    public EventNewUnlockedContent(Empire empire, StaticString unlockedContentName) : base(empire)
    {
        this.UnlockedContentName = unlockedContentName;
    }

    public StaticString UnlockedContentName { get; private set; }
}
