/*
 * Reports the number of unlocked deck slots before and after a change; both counts are set at
 * construction.
 */
using System;

public class EncounterPlayDeckUnlockedSlotsCountChangedEventArgs : EventArgs
{
	public EncounterPlayDeckUnlockedSlotsCountChangedEventArgs(int oldCount, int newCount)
	{
		this.OldCount = oldCount;
		this.NewCount = newCount;
	}

	public int NewCount { get; private set; }

	public int OldCount { get; private set; }
}
