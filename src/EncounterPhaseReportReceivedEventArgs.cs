/*
 * Carries the received phase report and its encounter to the event's handlers; both are set once,
 * at construction.
 */
using System;

public class EncounterPhaseReportReceivedEventArgs : EventArgs
{
	public EncounterPhaseReportReceivedEventArgs(Encounter encounter, EncounterPhaseReport phaseReport)
	{
		this.Encounter = encounter;
		this.PhaseReport = phaseReport;
	}

	public Encounter Encounter { get; private set; }

	public EncounterPhaseReport PhaseReport { get; private set; }
}
