/*
 * Base for empire events about one politics definition.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnPolitics : EmpireEvent
{
    public EventOnPolitics(Cyrotor.Unity.Game.Empire empire, PoliticsDefinition politics) : base(empire)
    {
        this.Politics = politics;
    }

    public PoliticsDefinition Politics { get; private set; }
}
