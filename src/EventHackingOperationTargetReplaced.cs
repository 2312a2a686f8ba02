/*
 * Forwards the empire, node and operation to the base hacking operation event and adds nothing
 * else.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationTargetReplaced : EventOnHackingOperation
{
	public EventHackingOperationTargetReplaced(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
