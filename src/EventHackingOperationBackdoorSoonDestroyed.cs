/*
 * Backdoor event subtype that differs from its base only by its type, while all four arguments
 * pass through.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationBackdoorSoonDestroyed : EventOnHackingOperationBackdoor
{
	public EventHackingOperationBackdoorSoonDestroyed(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, HackingOperationBackdoor hackingOperationBackdoor)
		: base(empire, instigator, gameNode, hackingOperationBackdoor) { }
}
