/*
 * Base for node events about a mothership.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnMothership : EventOnGameNode
{
    public EventOnMothership(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, Mothership mothership) : base(empire, gameNode)
    {
        this.Mothership = mothership;
    }

    /// <summary>
    /// The protected setter lets subclasses replace the mothership after construction.
    /// </summary>
    public Mothership Mothership { get; protected set; }
}
