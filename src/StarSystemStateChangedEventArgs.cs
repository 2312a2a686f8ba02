/*
 * Event data for a star system's state change: the system, its old state and its new state, each
 * set once by the constructor.
 */
using System;

public class StarSystemStateChangedEventArgs : EventArgs
{
	public StarSystemStateChangedEventArgs(ColonizedStarSystem colonizedStarSystem, StarSystemState oldState, StarSystemState state)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.OldState = oldState;
		this.State = state;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public StarSystemState OldState { get; private set; }

	public StarSystemState State { get; private set; }
}
