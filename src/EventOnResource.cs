/*
 * Empire event about a resource, identified only by name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnResource : EmpireEvent
{
    public EventOnResource(Empire empire, StaticString resourceName) : base(empire)
    {
        this.ResourceName = resourceName;
    }

    public StaticString ResourceName { get; private set; }
}
