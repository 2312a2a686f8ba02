/*
 * Base for empire events about a hero, with an optional instigating empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnHero : EmpireEvent
{
    public EventOnHero(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, Hero hero) : base(empire, instigator, null)
    {
        this.Hero = hero;
    }

    public EventOnHero(Cyrotor.Unity.Game.Empire empire, Hero hero) : base(empire)
    {
        this.Hero = hero;
    }

    public Hero Hero { get; private set; }
}
