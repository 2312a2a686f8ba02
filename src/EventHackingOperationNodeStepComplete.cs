/*
 * Hacking operation event that carries the progress still needed and hides itself when none is
 * needed.
 */
using Cyrotor.Unity.Game;

public class EventHackingOperationNodeStepComplete : EventOnHackingOperation
{
	public float NeededProgress { get; private set; }

	public override bool Hidden
	{
		get
		{
			// This is an exact float comparison: only a value of exactly 0 hides the event, and
			// 0.001 still shows it.
			return this.NeededProgress == 0f;
		}
	}

	public EventHackingOperationNodeStepComplete(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation, float neededProgress)
		: base(empire, gameNode, hackingOperation)
	{
		this.NeededProgress = neededProgress;
	}
}
