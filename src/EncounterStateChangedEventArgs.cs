/*
 * Event data pairing an encounter with the EncounterState it reports.
 */
using System;

public class EncounterStateChangedEventArgs : EventArgs
{
	public EncounterStateChangedEventArgs(Encounter encounter, EncounterState state)
	{
		this.Encounter = encounter;
		this.State = state;
	}

	public Encounter Encounter { get; private set; }

	public EncounterState State { get; private set; }
}
