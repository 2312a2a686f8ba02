/*
 * Hacking operation event that adds nothing to its base, and the empire, node and operation pass
 * straight through.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationTracedButNotCanceled : EventOnHackingOperation
{
	public EventHackingOperationTracedButNotCanceled(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
