/*
 * Empire event about a population affinity, identified only by name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnPopulation : EmpireEvent
{
    public EventOnPopulation(Cyrotor.Unity.Game.Empire empire, StaticString affinity) : base(empire)
    {
        this.Affinity = affinity;
    }

    public StaticString Affinity { get; private set; }
}
