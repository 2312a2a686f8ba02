/*
 * Event data for StatusChanged: the status before and after the change, the container that
 * SetStatus was given (possibly null), and the raisedEvent flag passed through unchanged from
 * SetStatus.
 */
using System;

public class BattleSimulationEntityStatusChangedEventArgs : EventArgs
{
	public BattleSimulationEntityStatusChangedEventArgs(EncounterEntityStatus oldStatus, EncounterEntityStatus newStatus, IEncounterReportInstructionsContainer instructionsContainer, bool raisedEvent)
	{
		this.OldStatus = oldStatus;
		this.NewStatus = newStatus;
		this.InstructionsContainer = instructionsContainer;
		this.RaisedEvent = raisedEvent;
	}

	public IEncounterReportInstructionsContainer InstructionsContainer { get; private set; }

	public EncounterEntityStatus NewStatus { get; private set; }

	public EncounterEntityStatus OldStatus { get; private set; }

	/// <summary>
	/// True when the change was already announced as a battle event.
	/// </summary>
	public bool RaisedEvent { get; private set; }
}
