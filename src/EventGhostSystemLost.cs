/*
 * Node event with no payload beyond the empire and the node.
 */
using Cyrotor.Unity.Game;

public class EventGhostSystemLost : EventOnGameNode
{
  public EventGhostSystemLost(Empire empire, GameNode gameNode) : base(empire, gameNode) { }
}
