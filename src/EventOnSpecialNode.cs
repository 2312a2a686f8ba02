/*
 * Base for node events on a special node, with the other empire as instigator.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnSpecialNode : EventOnGameNode, IEventOnSpecialNode
{
    public EventOnSpecialNode(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire otherEmpire, SpecialNode specialNode) : base(empire, otherEmpire, specialNode)
    {
    }

    /// <summary>
    /// Reads GameNode back as a SpecialNode; null if a subclass overrides GameNode with another
    /// node type.
    /// </summary>
    public SpecialNode SpecialNode
    {
        get
        {
            return this.GameNode as SpecialNode;
        }
    }
}
