/*
 * Hacking operation event subtype that only its type distinguishes, while all arguments pass
 * through.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationCanceledByTrace : EventOnHackingOperation
{
	public EventHackingOperationCanceledByTrace(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
