/*
 * Node event raised when an empire's fleet fires an obliterator at a node.
 */
using Cyrotor.Unity.Game;

public class EventObliteratorFired : EventOnGameNode
{
    /// <summary>
    /// It uses the base overload without an instigator; the firing fleet is kept separately.
    /// </summary>
    public EventObliteratorFired(Cyrotor.Unity.Game.Empire empire, Fleet fleet, GameNode node) : base(empire, node)
    {
        this.Fleet = fleet;
    }

    public Fleet Fleet { get; private set; }
}
