/*
 * Carries a galaxy encounter's state change to event handlers: the state it left and the state it
 * entered, both fixed at construction.
 */
using System;

public class GalaxyEncounterStateChangedEventArgs : EventArgs
{
	/// <summary>
	/// The previous state comes first; swapping the arguments would report the change backwards.
	/// </summary>
	public GalaxyEncounterStateChangedEventArgs(GalaxyEncounter.GalaxyEncounterState previousState, GalaxyEncounter.GalaxyEncounterState state)
	{
		this.PreviousState = previousState;
		this.State = state;
	}

	public GalaxyEncounter.GalaxyEncounterState PreviousState { get; private set; }

	public GalaxyEncounter.GalaxyEncounterState State { get; private set; }
}
