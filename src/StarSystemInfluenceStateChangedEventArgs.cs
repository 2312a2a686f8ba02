/*
 * Event data for a change in a colonized system's influence state: the system, its state before
 * the change and its state after, all fixed at construction.
 */
using System;

public class StarSystemInfluenceStateChangedEventArgs : EventArgs
{
	public StarSystemInfluenceStateChangedEventArgs(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem.ColonizedInfluenceState previousState, ColonizedStarSystem.ColonizedInfluenceState newState)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.PreviousState = previousState;
		this.NewState = newState;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public ColonizedStarSystem.ColonizedInfluenceState PreviousState { get; private set; }

	public ColonizedStarSystem.ColonizedInfluenceState NewState { get; private set; }
}
