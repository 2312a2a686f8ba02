/*
 * Backdoor event that passes the empire, instigator, node and backdoor straight to its base and
 * adds no state of its own.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationBackdoorDestroyed : EventOnHackingOperationBackdoor
{
	public EventHackingOperationBackdoorDestroyed(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, HackingOperationBackdoor hackingOperationBackdoor)
		: base(empire, instigator, gameNode, hackingOperationBackdoor) { }
}
