/*
 * Node event for an empire that observed another empire's obliterator fire.
 */
using Cyrotor.Unity.Game;

public class EventObliteratorFireObserved : EventOnGameNode
{
    public EventObliteratorFireObserved(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode node) : base(empire, instigator, node)
    {
    }
}
