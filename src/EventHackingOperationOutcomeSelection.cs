/*
 * Adds no data, and passes the empire, node and operation to the base hacking operation event.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationOutcomeSelection : EventOnHackingOperation
{
	public EventHackingOperationOutcomeSelection(Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
