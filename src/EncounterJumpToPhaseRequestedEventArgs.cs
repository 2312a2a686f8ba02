/*
 * Carries to handlers the encounter and the index of the phase to jump to.
 */
using System;

public class EncounterJumpToPhaseRequestedEventArgs : EventArgs
{
	public EncounterJumpToPhaseRequestedEventArgs(Encounter encounter, int phaseIndex)
	{
		this.Encounter = encounter;
		this.PhaseIndex = phaseIndex;
	}

	public Encounter Encounter { get; private set; }

	public int PhaseIndex { get; private set; }
}
