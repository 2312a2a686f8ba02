/*
 * Game node event that adds no data and is tied to the given node.
 */
using Cyrotor.Unity.Game;

public class EventHackingBeaconCreationFailed : EventOnGameNode
{
	public EventHackingBeaconCreationFailed(Empire empire, GameNode node) : base(empire, node) { }
}
