/*
 * Mothership event raised at a node when an empire loses its mothership.
 */
using Cyrotor.Unity.Game;

public class EventMothershipLost : EventOnMothership
{
    public EventMothershipLost(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, Mothership mothership) : base(empire, gameNode, mothership)
    {
    }
}
