/*
 * Event data for a change in synchronization state: the new state, the previous one, a cooling-off
 * period and whether a player is in transition. All four are fixed at construction.
 */
using System;

public class SynchronizationStateChangedArgs : EventArgs
{
	/// <summary>
	/// This shorter constructor records LastSyncState as Unset.
	/// </summary>
	public SynchronizationStateChangedArgs(SynchronizationState syncState, int coolingOffPeriod, bool? playerInTransition)
		: this(syncState, SynchronizationState.Unset, coolingOffPeriod, playerInTransition)
	{
	}

	public SynchronizationStateChangedArgs(SynchronizationState syncState, SynchronizationState lastSyncState, int coolingOffPeriod, bool? playerInTransition)
	{
		this.SyncState = syncState;
		this.LastSyncState = lastSyncState;
		this.CoolingOffPeriod = coolingOffPeriod;
		this.PlayerInTransition = playerInTransition;
	}

	public SynchronizationState SyncState { get; private set; }

	public SynchronizationState LastSyncState { get; private set; }

	public int CoolingOffPeriod { get; private set; }

	/// <summary>
	/// Null when the sender does not know whether a player is in transition.
	/// </summary>
	public bool? PlayerInTransition { get; private set; }
}
