/*
 * Hacking operation event subtype with no fields of its own, which forwards its three arguments.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationTraceStarted : EventOnHackingOperation
{
	public EventHackingOperationTraceStarted(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
