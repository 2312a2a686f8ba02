/*
 * Event data for a change of relation state between two empires: the empire whose relation
 * changed, the empire it is with, and the states before and after the change.
 */
using System;

public class DiplomaticRelationStateChangeEventArgs : EventArgs
{
	public DiplomaticRelationStateChangeEventArgs(Empire empire, Empire empireWithWhichTheStatusChange, DiplomaticRelationState previousState, DiplomaticRelationState newState)
	{
		this.Empire = empire;
		this.EmpireWithWhichTheStatusChange = empireWithWhichTheStatusChange;
		this.PreviousState = previousState;
		this.NewState = newState;
	}

	public Empire Empire { get; private set; }

	public Empire EmpireWithWhichTheStatusChange { get; private set; }

	public DiplomaticRelationState PreviousState { get; private set; }

	public DiplomaticRelationState NewState { get; private set; }
}
