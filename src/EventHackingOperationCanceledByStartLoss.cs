/*
 * Operation event subtype that adds no data and forwards the empire, node and operation to its
 * base.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationCanceledByStartLoss : EventOnHackingOperation
{
	public EventHackingOperationCanceledByStartLoss(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
