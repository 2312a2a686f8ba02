/*
 * Hacking operation event whose only addition is its type, while the three arguments go to the
 * base.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationSuccessful : EventOnHackingOperation
{
	public EventHackingOperationSuccessful(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
