/*
 * Takes no node argument because the event's node is the operation's TargetNode, so the operation
 * must not be null.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationTraceSuccessful : EventOnHackingOperation
{
	public EventHackingOperationTraceSuccessful(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, HackingOperation hackingOperation)
		: base(empire, instigator, hackingOperation.TargetNode, hackingOperation) { }
}
