/*
 * Mothership event raised at a node when an empire reclaims its mothership.
 */
using Cyrotor.Unity.Game;

public class EventMothershipReclaimed : EventOnMothership
{
    public EventMothershipReclaimed(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, Mothership mothership) : base(empire, gameNode, mothership)
    {
    }
}
