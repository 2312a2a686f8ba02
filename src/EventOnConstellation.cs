/*
 * Base for empire events about a single constellation.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnConstellation : EmpireEvent
{
    public EventOnConstellation(Empire empire, Constellation constellation) : base(empire)
    {
        this.Constellation = constellation;
    }

    public Constellation Constellation { get; private set; }
}
