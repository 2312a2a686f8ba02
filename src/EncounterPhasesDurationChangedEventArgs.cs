/*
 * Gives handlers each phase's duration, plus the start time and total duration of the battle
 * phases, all set at construction; the array is stored as given, not copied.
 */
using System;

public class EncounterPhasesDurationChangedEventArgs : EventArgs
{
	public EncounterPhasesDurationChangedEventArgs(double[] phasesDuration, double battlePhasesStartTime, double battlePhasesTotalDuration)
	{
		this.PhasesDuration = phasesDuration;
		this.BattlePhasesStartTime = battlePhasesStartTime;
		this.BattlePhasesTotalDuration = battlePhasesTotalDuration;
	}

	public double BattlePhasesStartTime { get; private set; }

	public double BattlePhasesTotalDuration { get; private set; }

	public double[] PhasesDuration { get; private set; }
}
