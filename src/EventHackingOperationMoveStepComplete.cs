/*
 * Hacking operation event with no added state, which forwards the empire, node and operation to
 * the base.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationMoveStepComplete : EventOnHackingOperation
{
	public EventHackingOperationMoveStepComplete(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
