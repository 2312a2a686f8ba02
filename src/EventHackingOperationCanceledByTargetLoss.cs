/*
 * Carries only what the base hacking operation event stores: the empire, the node and the
 * operation.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationCanceledByTargetLoss : EventOnHackingOperation
{
	public EventHackingOperationCanceledByTargetLoss(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
