/*
 * Hacking operation event with no extra state, whose empire, node and operation go straight to the
 * base.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationCanceledByRerouteLoss : EventOnHackingOperation
{
	public EventHackingOperationCanceledByRerouteLoss(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
