/*
 * Event data for DestructionComplete: the instructions container that was in use when the entity's
 * destruction completed.
 */
using System;

public class BattleSimulationEntityDestructionCompleteEventArgs : EventArgs
{
	public BattleSimulationEntityDestructionCompleteEventArgs(IEncounterReportInstructionsContainer instructionsContainer)
	{
		this.InstructionsContainer = instructionsContainer;
	}

	public IEncounterReportInstructionsContainer InstructionsContainer { get; private set; }
}
