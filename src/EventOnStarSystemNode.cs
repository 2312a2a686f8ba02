/*
 * Base for node events on a star system node, with an optional instigator.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnStarSystemNode : EventOnGameNode, IEventOnStarSystemNode
{
    /// <summary>
    /// The GameNode cast binds the base constructor that takes an instigator.
    /// </summary>
    public EventOnStarSystemNode(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, StarSystemNode starSystemNode) : base(empire, instigator, (GameNode)starSystemNode)
    {
    }

    public EventOnStarSystemNode(Cyrotor.Unity.Game.Empire empire, StarSystemNode starSystemNode) : base(empire, starSystemNode)
    {
    }

    /// <summary>
    /// Null if an override of GameNode returns a node that is not a star system node.
    /// </summary>
    public StarSystemNode StarSystemNode
    {
        get
        {
            return this.GameNode as StarSystemNode;
        }
    }
}
