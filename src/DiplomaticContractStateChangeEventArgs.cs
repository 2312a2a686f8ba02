/*
 * Event data for a change of a contract's state, carrying the contract and the state it held
 * before the change.
 */
using System;

public class DiplomaticContractStateChangeEventArgs : EventArgs
{
	public DiplomaticContractStateChangeEventArgs(DiplomaticContract diplomaticContract, DiplomaticContractState previousState)
	{
		this.DiplomaticContract = diplomaticContract;
		this.PreviousState = previousState;
	}

	public DiplomaticContract DiplomaticContract { get; private set; }

	public DiplomaticContractState PreviousState { get; private set; }
}
