/*
 * Hacking operation event with no state beyond the empire, node and operation it forwards.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationOutcomeApplied : EventOnHackingOperation
{
	public EventHackingOperationOutcomeApplied(Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
