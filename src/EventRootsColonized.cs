/*
 * Event on a game node holding only the empire and node.
 */
using Cyrotor.Unity.Game;

public class EventRootsColonized: EventOnGameNode
{
	public EventRootsColonized(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire, gameNode)
	{
	}
}
