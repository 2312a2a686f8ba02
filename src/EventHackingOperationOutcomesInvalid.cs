/*
 * Subtype of the hacking operation event with no members besides its forwarding constructor.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationOutcomesInvalid : EventOnHackingOperation
{
	public EventHackingOperationOutcomesInvalid(Empire empire, GameNode gameNode, HackingOperation hackingOperation)
		: base(empire, gameNode, hackingOperation) { }
}
