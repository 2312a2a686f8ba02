/*
 * Operation event with no added state, whose constructor forwards the empire, node and operation.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationStarted : EventOnHackingOperation
{
	public EventHackingOperationStarted(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
