/*
 * Base for empire events tied to a game node, with or without an instigating empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnGameNode : EmpireEvent, IEventOnGameNode
{
    public EventOnGameNode(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode) : base(empire, instigator, null)
    {
        this.GameNode = gameNode;
    }

    /// <summary>
    /// The (object[])null cast selects the base overload without an instigator. This path asserts
    /// that the empire is not null.
    /// </summary>
    public EventOnGameNode(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire, (object[])null)
    {
        Game.AssertNotNull(empire);
        this.GameNode = gameNode;
    }

    public virtual GameNode GameNode { get; private set; }
}
