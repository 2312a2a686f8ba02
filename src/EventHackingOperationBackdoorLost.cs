/*
 * Adds nothing to its base backdoor event, and the four constructor arguments are handed over as
 * they arrive.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationBackdoorLost : EventOnHackingOperationBackdoor
{
	public EventHackingOperationBackdoorLost(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, HackingOperationBackdoor hackingOperationBackdoor)
		: base(empire, instigator, gameNode, hackingOperationBackdoor) { }
}
