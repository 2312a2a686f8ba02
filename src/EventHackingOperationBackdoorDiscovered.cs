/*
 * Backdoor event with no state of its own, whose empire, instigator, node and backdoor all go
 * unchanged to the base.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationBackdoorDiscovered : EventOnHackingOperationBackdoor
{
	public EventHackingOperationBackdoorDiscovered(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, HackingOperationBackdoor hackingOperationBackdoor)
		: base(empire, instigator, gameNode, hackingOperationBackdoor) { }
}
