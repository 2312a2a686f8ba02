/*
 * Uses the two-argument status constructor, so StartNode, TargetNode and the operation GUID stay
 * at their defaults.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationDetected : EventHackingStatusChanged
{
	public EventHackingOperationDetected(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire, gameNode) { }
}
