/*
 * Node event that passes an instigating empire to the base, in addition to the receiving empire.
 */
using Cyrotor.Unity.Game;

public class EventGhostSystemDiscoveredOnOwnedSystem : EventOnGameNode
{
  public EventGhostSystemDiscoveredOnOwnedSystem(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode) : base(empire, instigator, gameNode) { }
}
