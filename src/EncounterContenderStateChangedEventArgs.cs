/*
 * Carries the old and new state of a contender; SetState raises it only when the state really
 * changes.
 */
using System;

public class EncounterContenderStateChangedEventArgs : EventArgs
{
	public EncounterContenderStateChangedEventArgs(EncounterContenderState previousState, EncounterContenderState state)
	{
		this.PreviousState = previousState;
		this.State = state;
	}

	public EncounterContenderState PreviousState { get; private set; }

	public EncounterContenderState State { get; private set; }
}
